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
            var mp = System.Windows.Forms.Cursor.Position;

            double left = tool.ActualWidth;
            double top = tool.ActualHeight;
            double mx = (double)values[1];
            double my = (double)values[2];

            double ret_x = mx / left;
            double ret_y = my / top;

            Point point = new Point(ret_x, ret_y);

            return point;
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
