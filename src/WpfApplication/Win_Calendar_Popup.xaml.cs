/*
 * Shows a date-picker popup window and custom Today and Not-use buttons for its calendar. Each
 * button picks or clears a date and then hides the calendar; the window's visibility hook turns
 * that into hiding the popup. A new selection is passed to the owner window when the owner
 * implements ICalendarNotifier, and the popup also hides when it loses activation. It is hidden
 * rather than closed, so Show can position it and show it again.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace WpfApplication
{
    /// <summary>
    /// Calendar button that selects today unless today is blacked out.
    /// </summary>
    public class CalendarTodayButton : System.Windows.Controls.Button
    {
        /// <summary>
        /// The button reaches its calendar through this property, so Calendar must be set, for
        /// example by a style binding, before a click.
        /// </summary>
        public static readonly DependencyProperty CalendarProperty = DependencyProperty.Register("Calendar", typeof(Microsoft.Windows.Controls.Calendar), typeof(CalendarTodayButton));

        public Microsoft.Windows.Controls.Calendar Calendar
        {
            get { return (Microsoft.Windows.Controls.Calendar)GetValue(CalendarProperty); }
            set { SetValue(CalendarProperty, value); }
        }

        public CalendarTodayButton()
        {
            this.Content = this.FindResource("Common.today").ToString();
            this.Margin = new Thickness(0, 5, 0, 0);
            this.Padding = new Thickness(5);
            this.HorizontalAlignment = HorizontalAlignment.Center;
            this.Click += new RoutedEventHandler(CalendarTodayButton_Click);
        }

        protected void CalendarTodayButton_Click(object sender, RoutedEventArgs e)
        {
            // When BlackoutDates covers today, the alert goes to the owner of the window holding
            // the button and the selection is left unchanged.
            if (Calendar.BlackoutDates.Contains(DateTime.Now)) //  날짜 선택 가능하도록 한정시켜놓은 상태에서, 오늘 날짜가 선택 불가한 날짜 그룹에 속할 경우
            {
                System.Windows.Window win = System.Windows.Window.GetWindow(this);
                System.Windows.Window owner = win.Owner;
                string strMessage = this.FindResource("Message.alert_today_unable").ToString();
                MessageDlg.Show(owner, strMessage);
            }
            else
            {
                Calendar.DisplayDate = DateTime.Now.Date;
                Calendar.SelectedDate = DateTime.Now.Date;

                // Hiding the calendar fires the popup's IsVisibleChanged hook, which hides the
                // popup window.
                Calendar.Visibility = Visibility.Hidden;
            }
        }
    }

    /// <summary>
    /// Calendar button that clears the selection, for fields where "no date" is allowed.
    /// </summary>
    public class CalendarNotUseButton : System.Windows.Controls.Button
    {
        public static readonly DependencyProperty CalendarProperty = DependencyProperty.Register("Calendar", typeof(Microsoft.Windows.Controls.Calendar), typeof(CalendarNotUseButton));

        public Microsoft.Windows.Controls.Calendar Calendar
        {
            get { return (Microsoft.Windows.Controls.Calendar)GetValue(CalendarProperty); }
            set { SetValue(CalendarProperty, value); }
        }

        public CalendarNotUseButton()
        {
            this.Content = this.FindResource("Common.not_use").ToString();
            this.Margin = new Thickness(10, 5, 0, 0);
            this.Padding = new Thickness(5);
            this.HorizontalAlignment = HorizontalAlignment.Center;
            this.Click += new RoutedEventHandler(CalendarNotUseButton_Click);
        }

        private void CalendarNotUseButton_Click(object sender, RoutedEventArgs e)
        {
            // The selection is cleared before the calendar is hidden, which then hides the popup.
            Calendar.SelectedDate = null;
            Calendar.Visibility = Visibility.Hidden;
        }
    }

    /// <summary>
    /// Win_Calendar_Popup.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class Win_Calendar_Popup : Window
    {
        /// <summary>
        /// Passing true switches to the style with both Today and Not-use buttons; otherwise the
        /// XAML style stays.
        /// </summary>
        public Win_Calendar_Popup(bool bUseNotUseButton = false)
        {
            InitializeComponent();

            // Any code that hides the calendar also hides this window.
            this.calendar.IsVisibleChanged += delegate(object o, DependencyPropertyChangedEventArgs e)
            {
                if (this.calendar.IsVisible == false)
                {
                    this.Visibility = Visibility.Hidden;
                }
            };

            if (bUseNotUseButton == true)
            {
                calendar.Style = this.FindResource("TodayAndNotUseButtonCalendarStyle") as Style;
            }
        }

        public void SetDate(DateTime dt)
        {
            this.calendar.DisplayDate = dt;
            this.calendar.SelectedDate = dt;
        }

        /// <summary>
        /// Keeps at most one blackout range: the old ranges are cleared and a null range leaves
        /// none.
        /// </summary>
        public void SetBlackoutDates(Microsoft.Windows.Controls.CalendarDateRange range)
        {
            this.calendar.BlackoutDates.Clear();
            if (range != null)
            {
                this.calendar.BlackoutDates.Add(range);
            }
        }

        /// <summary>
        /// Makes the calendar visible again as well, because the buttons and the hook leave it
        /// hidden after the last use.
        /// </summary>
        public void Show(double left, double top)
        {
            Left = left;
            Top = top;

            this.Visibility = Visibility.Visible;
            this.calendar.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Losing activation, for example on a click outside, hides the popup without choosing a
        /// date.
        /// </summary>
        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);

            this.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Passes the new selection, which may be null, to an owner that implements
        /// ICalendarNotifier, then hides the popup; an owner without the interface is not told.
        /// </summary>
        private void calendar_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            Microsoft.Windows.Controls.Calendar cal = sender as Microsoft.Windows.Controls.Calendar;
            if (cal != null)
            {
                if (this.Owner != null)
                {
                    ICalendarNotifier notifier = this.Owner as ICalendarNotifier;
                    if (notifier != null)
                    {
                        notifier.NotifyDateChanged(this, cal.SelectedDate);
                    }
                }

                this.Visibility = Visibility.Hidden;
            }
        }
    }
}
