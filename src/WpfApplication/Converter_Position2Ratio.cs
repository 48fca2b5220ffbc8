/*
 * Multi-binding converter that turns a mouse position into fractions of a Button's actual size,
 * reading the button, x and y in that order. A button 200 wide and 40 high with the point at 50,
 * 10 gives 0.25, 0.25.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace WpfApplication
{
    class Converter_Position2Ratio : IMultiValueConverter
    {
        public object Convert(
        object[] values,
        Type targetType,
        object parameter,
        CultureInfo culture)
        {
            Button tool = values[0] as Button;
            double width = tool.ActualWidth;
            double height = tool.ActualHeight;
            double mx = (double)values[1];
            double my = (double)values[2];

            double ret_x = mx / width;
            double ret_y = my / height;

            return new Point(ret_x, ret_y);
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
