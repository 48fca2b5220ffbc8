/*
 * Sets the main window's recording timer: a time in minutes and an action when it runs out (pause
 * or stop the recording, exit the program, sleep or shut down the PC). On load it reads the
 * current timer from MainWindow, changes go back through RequestSetRecordTimer, and the Notify
 * methods update it from outside by posting their UI work to the dispatcher. GetInstance keeps a
 * single open instance, which OnClosed clears.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace WpfApplication
{
    public partial class Win_Timer : IWin_Draggable
    {
        private bool _bUsing;
        /// <summary>
        /// Only a change of value posts work. On, it shows the time left and swaps area_ready for
        /// area_set; off, it swaps them back.
        /// </summary>
        private bool bUsing
        {
            get
            {
                return _bUsing;
            }
            set
            {
                if (_bUsing != value)
                {
                    _bUsing = value;
                    // The posted action reads _bUsing when it runs, so two quick changes both show
                    // the last value.
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Action)(() =>
                    {
                        if (_bUsing)
                        {
                            int nLeftSeconds = win_main.GetRecordTimerSecLeft();
                            // Shows the time left at once instead of waiting for the next alert.
                            NotifyTimerAlert((uint)nLeftSeconds);
                            area_ready.Visibility = Visibility.Hidden;
                            area_set.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            area_ready.Visibility = Visibility.Visible;
                            area_set.Visibility = Visibility.Hidden;
                        }
                    }));
                }
            }
        }

        private MainWindow win_main;
        private static Win_Timer win_this;
        public static Win_Timer GetInstance()
        {
            if(win_this == null)
            {
                win_this = new Win_Timer();
            }
            return win_this;
        }

        private Win_Timer()
        {
            this.win_main = MainWindow.GetMainWindow();
            InitializeComponent();
            Loaded += Win_Timer_Loaded;
        }

        void Win_Timer_Loaded(object sender, RoutedEventArgs e)
        {
            // The timer value is in seconds and is shown as whole minutes: 150 shows 2.
            uint nCurTimerValue = win_main.GetRecTimerValue();
            uint nMin = nCurTimerValue / 60;
            txtbox_min.Text = string.Format("{0}", nMin);

            // The action is preselected only while a timer runs; a type not listed leaves the
            // selection as it is.
            if (win_main.IsRecordTimerUse())
            {
                bUsing = true;
                RECTIMERTYPE type = win_main.GetRecordTimerType();
                switch (type)
                {
                    case RECTIMERTYPE.RECTIMERTYPE_RECPAUSE:
                        Combo_Execution.SelectedItem = item_recpause; break;
                    case RECTIMERTYPE.RECTIMERTYPE_RECSTOP:
                        Combo_Execution.SelectedItem = item_recstop; break;
                    case RECTIMERTYPE.RECTIMERTYPE_PROGRAMOFF:
                        Combo_Execution.SelectedItem = item_progexit; break;
                    case RECTIMERTYPE.RECTIMERTYPE_SLEEPMODE:
                        Combo_Execution.SelectedItem = item_pcsleep; break;
                    case RECTIMERTYPE.RECTIMERTYPE_PCSHUTDOWN:
                        Combo_Execution.SelectedItem = item_pcoff; break;
                }
            }

        }

        private void txtbox_min_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Space and IME-processed keys are swallowed; with the digit check below, typing gives
            // only digits.
            if (e.Key == System.Windows.Input.Key.Space || e.Key == System.Windows.Input.Key.ImeProcessed)
            {
                e.Handled = true;
            }
        }

        private void txtbox_min_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            int num;
            // Each typed piece must parse as a number: "5" passes, "a" or "-" is blocked.
            if (!int.TryParse(e.Text, out num))
            {
                e.Handled = true;
            }
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Acts only while this window is the active one.
            if (IsActive)
            {
                RECTIMERTYPE type = RetrieveTimerTypeFromComboBox();
                // While a timer runs, it is set again with the same seconds left, so only its
                // action changes; otherwise nothing is sent until Apply.
                if (bUsing)
                {
                    int nLeftSeconds = win_main.GetRecordTimerSecLeft();
                    win_main.RequestSetRecordTimer(type, (uint)nLeftSeconds);
                }
            }
        }

        private RECTIMERTYPE RetrieveTimerTypeFromComboBox()
        {
            // Stop recording is the result when the tag matches no case.
            RECTIMERTYPE type = RECTIMERTYPE.RECTIMERTYPE_RECSTOP;
            ComboBoxItem item = Combo_Execution.SelectedItem as ComboBoxItem;
            switch (item.Tag.ToString())
            {
                case "rec_pause": type = RECTIMERTYPE.RECTIMERTYPE_RECPAUSE; break;
                case "rec_stop": type = RECTIMERTYPE.RECTIMERTYPE_RECSTOP; break;
                case "prog_exit": type = RECTIMERTYPE.RECTIMERTYPE_PROGRAMOFF; break;
                case "com_sleep": type = RECTIMERTYPE.RECTIMERTYPE_SLEEPMODE; break;
                case "com_exit": type = RECTIMERTYPE.RECTIMERTYPE_PCSHUTDOWN; break;
            }
            return type;
        }

        private void Button_DlgClose(object sender, RoutedEventArgs e)
        {
            MyClose();
        }

        protected override void OnClosed(EventArgs e)
        {
            Win_Timer.win_this = null;
            base.OnClosed(e);
        }

        private void Button_Apply(object sender, RoutedEventArgs e)
        {
            uint nMinTime;
            // A box that doesn't parse leaves the timer as it is, but the dialog still closes; 5
            // minutes is sent as 300 seconds.
            if (uint.TryParse(txtbox_min.Text, out nMinTime))
            {
                RECTIMERTYPE type = RetrieveTimerTypeFromComboBox();
                uint nCountTime = nMinTime * 60;
                win_main.RequestSetRecordTimer(type, nCountTime);
            }

            MyClose();
        }

        private void Button_TimerCancel(object sender, RoutedEventArgs e)
        {
            // Asks the main window to cancel; the window stays open.
            win_main.RequestCancelRecordTimer();
        }

        public void NotifyTimerAlert(uint nLeftSeconds)
        {
            // 125 seconds shows "02:05"; 6000 seconds shows "100:00", as the format gives at least
            // two digits.
            uint nMin = nLeftSeconds / 60;
            uint nSec = nLeftSeconds % 60;
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Action)(() =>
            {
                txt_description.Text = string.Format("{0:00}:{1:00} ", nMin, nSec);
                txt_description.Text += FindResource("Timer.finish_aftertime").ToString();
            }));
        }

        public void NotifyTimerUse(bool bUse)
        {
            bUsing = bUse;
        }

        public void NotifyRecStateChanged(MainWindowViewModel.RECSTATE state)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Action)(() =>
            {
               // Editing is disabled only while the recording is stopped; every other state
               // enables it.
               switch (state)
               {
                   case MainWindowViewModel.RECSTATE.STATE_STOP:
                       txtbox_min.IsEnabled = false;
                       Combo_Execution.IsEnabled = false;
                       BtnApply.IsEnabled = false;
                       break;
                   default:
                       txtbox_min.IsEnabled = true;
                       Combo_Execution.IsEnabled = true;
                       BtnApply.IsEnabled = true;
                       break;

               }
            }));
        }
    }
}
