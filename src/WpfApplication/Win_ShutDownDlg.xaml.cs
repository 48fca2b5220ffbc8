/*
 * Counts down once per second from 60 on the dispatcher and then runs shutdown /s /t 0.
 * GetInstance keeps a single dialog, and closing it any way, including after the shutdown command,
 * stops the timer and clears that instance.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;

namespace WpfApplication
{
    /// <summary>
    /// Interaction logic for Win_ShutDownDlg.xaml: counts down and then shuts the PC down, unless
    /// the user cancels (the button, Escape or closing the window).
    /// </summary>
    public partial class Win_ShutDownDlg : IWin_Draggable
    {
        private static Win_ShutDownDlg win_this;
        public static Win_ShutDownDlg GetInstance()
        {
            // The countdown starts in the constructor, so it begins when the instance is first
            // created, not when the window is shown.
            if (win_this == null)
            {
                win_this = new Win_ShutDownDlg();
            }
            return win_this;
        }

        int nLeftSeconds = 60;
        DispatcherTimer timer = new DispatcherTimer();

        private Win_ShutDownDlg()
        {
            InitializeComponent();
            UpdateDescription();

            timer.Interval = TimeSpan.FromSeconds(1);
            timer.Tick += timer_Tick;
            timer.Start();
        }

        void timer_Tick(object sender, EventArgs e)
        {
            nLeftSeconds--;
            UpdateDescription();
            // The text shows 0 before the command runs, and Close then goes through OnClosed like
            // a cancel.
            if (nLeftSeconds <= 0)
            {
                timer.Stop();
                Process.Start(new ProcessStartInfo("shutdown", "/s /t 0") { UseShellExecute = false, CreateNoWindow = true });
                Close();
            }
        }

        void UpdateDescription()
        {
            txt_description.Text = string.Format(FindResource("ShutDown.description").ToString(), nLeftSeconds);
        }

        private void Button_Cancel(object sender, RoutedEventArgs e)
        {
            MyClose();
        }

        protected override void OnClosed(EventArgs e)
        {
            timer.Stop();
            // Cleared so that the next GetInstance builds a new dialog with a fresh 60-second
            // count.
            Win_ShutDownDlg.win_this = null;
            base.OnClosed(e);
        }
    }
}
