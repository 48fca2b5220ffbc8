/*
 * Maps the recording state to the visibility of a control chosen by the converter parameter. The
 * element tagged "Stop" is visible only while recording, and any other parameter is visible while
 * stopped or paused and collapsed while recording.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace WpfApplication
{
    class MainRadioStateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Collapsed is also the result for any state value not listed below.
            Visibility vis = Visibility.Collapsed;

            string param = parameter as string;
            // The value is unboxed to int and matched against the RECSTATE values cast to int.
            int state = (int)value;
            switch (state)
            {
                // Stopped and paused are handled alike, hiding the "Stop" element and showing
                // every other one.
                case (int)(MainWindowViewModel.RECSTATE.STATE_STOP):
                    {
                        if (param.CompareTo("Stop") == 0)
                        {
                            vis = Visibility.Collapsed;
                        }
                        else
                        {
                            vis = Visibility.Visible;
                        }
                    }
                    break;
                // Recording is the reverse case: only the "Stop" element shows, and every other
                // parameter collapses.
                case (int)(MainWindowViewModel.RECSTATE.STATE_REC):
                    {
                        if (param.CompareTo("Stop") == 0)
                        {
                            vis = Visibility.Visible;
                        }
                        else
                        {
                            vis = Visibility.Collapsed;
                        }
                    }
                    break;
                case (int)(MainWindowViewModel.RECSTATE.STATE_PAUSE):
                    {
                        if (param.CompareTo("Stop") == 0)
                        {
                            vis = Visibility.Collapsed;
                        }
                        else
                        {
                            vis = Visibility.Visible;
                        }
                    }
                    break;
                default:
                    break;
            }
            return vis;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
