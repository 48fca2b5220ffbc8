/*
 * Multi-binding converter that scales a width by value over maximum, reading width, maximum and
 * value in that order; width 200, maximum 10 and value 5 give 100.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace WpfApplication
{
    class Converter_GetFillWidthOnSlider : IMultiValueConverter
    {
        public object Convert(
        object[] values,
        Type targetType,
        object parameter,
        CultureInfo culture)
        {
            // Any failed cast, such as an input that is not a boxed double, ends in the catch and
            // yields 0.
            try
            {
                double actWidth = (double)values[0];
                double maximum = (double)values[1];
                double value = (double)values[2];
                return actWidth * value / maximum;
            }
            catch
            {
                return 0;
            }
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
