/*
 * Shows one filename entry as a selectable row: a radio button, a text block for display and a
 * text box for editing, which SetMode swaps. A single click on the text block checks the radio. A
 * double click also switches to edit mode, and a 200 ms timer tells the two apart. Selection,
 * editing and deletion are reported to the parent window through RequestEditStateOff and
 * RequestDeleteItem. Typed text is passed through MainWindowViewModel.CheckFilenameString, and
 * leaving edit mode with blank text restores the text saved on entry.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace WpfApplication
{
    /// <summary>
    /// Interaction logic for Con_FilenameList.xaml
    /// </summary>
    public partial class Con_FilenameList : UserControl
    {
        Win_FilenameList win_parent = null;
        /// <summary>
        /// A System.Timers.Timer raises Elapsed on a thread-pool thread, so the work it triggers is
        /// sent back through the Dispatcher in SingleClickEvent.
        /// </summary>
        System.Timers.Timer ClickTimer;//clickTimer 객체생성
        /// <summary>
        /// Set by each first click and cleared by a second click or by the timer, so a click counts
        /// as single only if no second one arrives within the interval.
        /// </summary>
        bool bSingleClick = true;//single Click 체크 변수
        public string InitText = string.Empty;
        /// <summary>
        /// Holds the text saved on entering edit mode, which SetMode restores if editing leaves the
        /// name blank.
        /// </summary>
        string Text_back = string.Empty;

        public static readonly DependencyProperty MyTextProperty = DependencyProperty.Register("MyText", typeof(string), typeof(Con_FilenameList), new UIPropertyMetadata("This Is Some Text Of Mine"));
        public string MyText
        {
            get { return (string)GetValue(MyTextProperty); }
            set { SetValue(MyTextProperty, value); }
        }

        public Con_FilenameList(string str, Win_FilenameList win, int nMaxLength)
        {
            InitializeComponent();
            this.win_parent = win;
            ClickTimer = new System.Timers.Timer();
            ClickTimer.Interval = 200;
            ClickTimer.Elapsed += new System.Timers.ElapsedEventHandler(ClickTimer_Elapsed);
            InitText = Text_back = str;
            MyText = InitText;
            // Caps the entry at 140 characters even if the caller allows more: nMaxLength 255
            // gives 140, and 50 gives 50.
            txtbox.MaxLength = Math.Min(140, nMaxLength);
            // Dims the control with a half-transparent white overlay while it is disabled, and
            // removes the overlay when it is enabled again.
            this.IsEnabledChanged += delegate
            {
                if (this.IsEnabled)
                {
                    grid_overlay.Background = null;
                    grid_overlay.Opacity = 0.0;
                }
                else
                {
                    grid_overlay.Background = new SolidColorBrush(Colors.White);
                    grid_overlay.Opacity = 0.5;
                }
                
            };

        }
        private void txtbox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if(e.ClickCount == 2)
            {
                this.txtbox.Focus();
            }
            else
            {
                // A single press on the text box of an unselected row only selects the row, and
                // marking the event handled keeps the text box from taking the click.
                if (this.radio.IsChecked != true)
                {
                    this.radio.IsChecked = true;
                    this.radio.Focus();
                    e.Handled = true;
                }
            }

        }

        //TextBlock Mouse Down Event
        private void txtblock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount < 2)
            {
                bSingleClick = true;
                ClickTimer.Start();
            }
            else if (e.ClickCount == 2)
            {
                bSingleClick = false;
                ClickTimer.Stop();
                // Both actions are queued on the Dispatcher in this order, so the radio is checked
                // before edit mode is entered.
                this.SingleClickEvent();//single Click method Call
                this.DoubleClickEvent();//Double Click method Call
            }
        }
        //clickTimer Elapsed Method
        private void ClickTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (bSingleClick == true)//single click
            {
                ClickTimer.Stop();
                bSingleClick = false;

                this.SingleClickEvent();//single Click method Call
            }
        }

        private void txtbox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            SetMode(MODE.MODE_STATIC);
        }

        //Single Click Event
        private void SingleClickEvent()
        {
            // Queued rather than run directly because it may be called from the timer's thread,
            // where WPF controls cannot be touched.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Action)(() =>
            {
                if (this.radio.IsChecked != true)
                {
                    this.radio.IsChecked = true;
                    this.radio.Focus();
                }
            }));
        }

        //Double Click Event
        private void DoubleClickEvent()
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Action)(() =>
            {
                SetMode(MODE.MODE_EDIT);
                if (win_parent != null)
                {
                    win_parent.RequestEditStateOff(this);
                }
            }));
        }

        private void radio_Checked(object sender, RoutedEventArgs e)
        {
            if (win_parent != null)
            {
                win_parent.RequestEditStateOff(this);
            }
        }

        private void btn_delete_Click(object sender, RoutedEventArgs e)
        {
            if (win_parent != null)
            {
                win_parent.RequestDeleteItem(this);

            }
        }


        private void txtbox_TextChanged(object sender, TextChangedEventArgs e)
        {
            int selectedIdx = txtbox.SelectionStart;
            // When the checker changes the text, the text is replaced and the caret moves one
            // place left of where it was; for example, a caret at 5 becomes 4.
            string strChecked = MainWindowViewModel.CheckFilenameString(txtbox.Text, win_parent );
            if (strChecked != txtbox.Text)
            {
                txtbox.Text = strChecked;
                txtbox.Select(selectedIdx-1, 0);
            }
        }

        public void SetMode(MODE mode = MODE.MODE_EDIT)
        {
            if (mode == MODE.MODE_STATIC)
            {
                // All returns true for an empty string, so both an empty name and a
                // whitespace-only name are replaced by the saved text.
                if (txtbox.Text.All(Char.IsWhiteSpace ))
                {
                    txtbox.Text = Text_back;
                }
                this.txtblock.Visibility = Visibility.Visible;
                this.txtbox.Visibility = Visibility.Hidden;
            }
            else if (mode == MODE.MODE_EDIT)
            {
                // Saves the displayed text so it can be restored if editing leaves the name blank.
                Text_back = txtblock.Text;
                this.txtblock.Visibility = Visibility.Hidden;
                this.txtbox.Visibility = Visibility.Visible;
            }
        }

        public enum MODE
        {
            MODE_STATIC,
            MODE_EDIT
        }
    }

}
