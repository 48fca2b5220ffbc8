/*
 * Lets a window receive a changed date, possibly null, along with the window it came from.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace WpfApplication
{
    internal interface ICalendarNotifier
    {
        void NotifyDateChanged(Window win_from, DateTime? dt);
    }
}
