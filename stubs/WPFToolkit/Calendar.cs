/*
 * Stand-in for the WPF Toolkit calendar (not served): the toolkit's Calendar and CalendarDateRange
 * over the framework's own, and the toolkit's XAML namespace.
 */
using System;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/wpf/2008/toolkit", "Microsoft.Windows.Controls")]

namespace Microsoft.Windows.Controls
{
    public class Calendar : System.Windows.Controls.Calendar
    {
    }

    public class CalendarDateRange
    {
        public DateTime Start { get; set; }
        public DateTime End { get; set; }

        public CalendarDateRange(DateTime start, DateTime end) { Start = start; End = end; }

        public static implicit operator System.Windows.Controls.CalendarDateRange(CalendarDateRange range)
        {
            return new System.Windows.Controls.CalendarDateRange(range.Start, range.End);
        }
    }
}
