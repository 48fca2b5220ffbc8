/*
 * Displays one scheduled recording as a list row and forwards the user's actions on it to the main
 * window. The constructor passes an sTimerinfo to SetElement, which formats the 12-hour time, the
 * length and the repeat days into labels and keeps the item ID in Tag. SwitchItem, DeleteItem and
 * EditItem read that ID back from Tag and call MainWindow. Hover and selection both animate the
 * Background color, and IsMouseEntered and bSelected decide which color each animation targets.
 * SetEditMode slides the delete area open or shut.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.Windows.Input;

namespace WpfApplication
{
	/// <summary>
	/// Con_SchedulerList.xaml에 대한 상호 작용 논리
	/// </summary>
	public partial class Con_SchedulerList : UserControl
	{
        /// <summary>
        /// Backing value for bScheduleIsNow; the setter also shows the select_tag strip when true
        /// and collapses it when false.
        /// </summary>
        private bool _bScheduleIsNow;
        public bool bScheduleIsNow
        {
            set
            {
                _bScheduleIsNow = value;
                if(_bScheduleIsNow)
                {
                    select_tag.Visibility = Visibility.Visible;
                }
                else
                {
                    select_tag.Visibility = Visibility.Collapsed;
                }
            }
            get
            {
                return _bScheduleIsNow;
            }
        }
        /// <summary>
        /// Mirrors element.bOn as last read by SetElement.
        /// </summary>
        private bool bOn = true;
        private MainWindow win_main;

		private NamespaceManaged.sTimerinfo element;
        private System.Windows.Media.SolidColorBrush brush_Selected;
        private System.Windows.Media.SolidColorBrush brush_Over;
        private System.Windows.Media.SolidColorBrush tag_Selected;
        private System.Windows.Media.SolidColorBrush tag_Over;
        private Duration duration = new Duration(new TimeSpan(0, 0, 0, 0, 200));

        public Con_SchedulerList(NamespaceManaged.sTimerinfo element)
		{
            // Hover and selection background colors; the two tag brushes hold the same color.
            brush_Selected = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 217, 213));
            brush_Over = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 195, 189));
            tag_Selected = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 249, 121, 85));
            tag_Over = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 249, 121, 85));

            InitializeComponent();

            // Runs after InitializeComponent because the setter touches select_tag, which exists
            // only once the XAML is loaded.
            bScheduleIsNow = false;
            // win_main must be set before SetElement: assigning btn_onoff.IsChecked there raises
            // Checked when bOn is true, and that handler calls win_main.
            win_main = MainWindow.GetMainWindow();

			SetElement(element);
			// Starts with the delete area at width 0, without animating.
			SetEditMode(false, false);
		}

		public NamespaceManaged.sTimerinfo GetElement()
		{
			return element;
		}

		public void SetElement(NamespaceManaged.sTimerinfo element)
		{
			// A null element leaves the row and the stored element unchanged.
			if(element != null)
			{
				this.element = element;

				// The ID travels in Tag; SwitchItem, DeleteItem and EditItem parse it back with
				// Convert.ToInt32.
				this.Tag = element.nID;

				int nHour = element.nHour;
				int nMinute = element.nMinute;

                string strAMPM = null;
                string strTime = null;

                // Maps a 0–23 hour to 12-hour form: 0 becomes 12 AM, 1–11 stay AM, 12 stays as 12
                // PM, and 13–23 drop 12 hours, so 13 shows as 01 PM.
                if (nHour == 0)
                {
                    // 오전 12시
                    nHour = 12;
                    strAMPM = this.FindResource("Schedules.am").ToString();
                }
                else if (nHour <= 11)
                {
                    // 오전 1시 ~ 11시
                    strAMPM = this.FindResource("Schedules.am").ToString();
                }
                else if (nHour == 12)
                {
                    // 오후 12시
                    strAMPM = this.FindResource("Schedules.pm").ToString();
                }
                else
                {
                    // 오후 1시 ~ 11시
                    nHour -= 12;
                    strAMPM = this.FindResource("Schedules.pm").ToString();
                }

                // Two-digit hour and minute, e.g. hour 1 and minute 5 give "01:05".
                strTime = string.Format("{0:00}:{1:00}", nHour, nMinute);

                // Splits the length in seconds into hours, minutes and seconds; 3725 gives 1, 2
                // and 5, since 3725 / 3600 = 1, 125 / 60 = 2 and 3725 % 60 = 5.
                uint dwSecond = element.dwDuration;
                uint dwSecond_Hour = dwSecond / 3600;
                uint dwSecond_Min = (dwSecond % 3600) / 60;
                uint dwSecond_Sec = (dwSecond % 60);
                string strDuration = null;

                // A zero length leaves strDuration null and the duration label empty. Otherwise
                // each part is appended only if nonzero, so 3600 shows only the hour part after
                // the "Schedules.from" text.
                if(dwSecond > 0)
                {
                    strDuration = this.FindResource("Schedules.from").ToString() + " ";
                
                    if (dwSecond_Hour > 0)
                    {
                        strDuration += string.Format("{0}{1} ", dwSecond_Hour, this.FindResource("Common.hour2").ToString());
                    }

                    if (dwSecond_Min > 0)
                    {
                        strDuration += string.Format("{0}{1} ", dwSecond_Min, this.FindResource("Common.minute").ToString());
                    }

                    if (dwSecond_Sec > 0)
                    {
                        strDuration += string.Format("{0}{1}", dwSecond_Sec, this.FindResource("Common.second").ToString());
                    }
                }

                string strTitle = element.strComment.ToString();
				bOn = element.bOn;

                bool bMon = element.bMon;
                bool bTue = element.bTue;
                bool bWed = element.bWed;
                bool bThu = element.bThu;
                bool bFri = element.bFri;
                bool bSat = element.bSat;
                bool bSun = element.bSun;

                // Repeat days are listed Monday through Sunday, each followed by a space; with no
                // day set the label gets an empty string.
                string strRepeat = string.Empty;
                strRepeat += bMon ? string.Format("{0} ", this.FindResource("Common.monday").ToString()) : string.Empty;
                strRepeat += bTue ? string.Format("{0} ", this.FindResource("Common.tuesday").ToString()) : string.Empty;
                strRepeat += bWed ? string.Format("{0} ", this.FindResource("Common.wednesday").ToString()) : string.Empty;
                strRepeat += bThu ? string.Format("{0} ", this.FindResource("Common.thursday").ToString()) : string.Empty;
                strRepeat += bFri ? string.Format("{0} ", this.FindResource("Common.friday").ToString()) : string.Empty;
                strRepeat += bSat ? string.Format("{0} ", this.FindResource("Common.saturday").ToString()) : string.Empty;
                strRepeat += bSun ? string.Format("{0} ", this.FindResource("Common.sunday").ToString()) : string.Empty;

                label_ampm.Content = strAMPM;
                label_time.Content = strTime;
                label_duration.Content = strDuration;
                label_title.Text = strTitle;
                label_day.Content = strRepeat;
                // Assigning IsChecked raises Checked or Unchecked when the value changes, so
                // btn_onoff_toggled and SwitchItem also run from here and report the state to the
                // main window.
                btn_onoff.IsChecked = bOn;
            }
		}

        /// <summary>
        /// Reapplies the stored element so the labels pick up changes made to its fields since the
        /// last SetElement.
        /// </summary>
        public void UpdateUI()
        {
            SetElement(GetElement());
        }

		private void btn_onoff_toggled(object sender, RoutedEventArgs e)
		{
			// Both Checked and Unchecked land here, so the new state is read from IsChecked.
			SwitchItem(btn_onoff.IsChecked.Value);
		}

		private void Button_Click_Delete(object sender, RoutedEventArgs e)
		{
			DeleteItem();
		}

		private void Button_Click_Modify(object sender, RoutedEventArgs e)
		{
			EditItem();
		}

        private void ContentControl_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
			// A double-click while the switch or the delete button is being pressed doesn't open
			// the editor.
			if(btn_onoff.IsPressed == false && btn_delete.IsPressed == false)
			{
                EditItem();
			}
        }

        /// <summary>
        /// Updates the held element first so a later UpdateUI shows the new state, then reports the
        /// ID and state to the main window.
        /// </summary>
        private void SwitchItem(bool bOn)
        {
			element.bOn = bOn;
			int nID = Convert.ToInt32(this.Tag.ToString());
			win_main.RequestSchedulerItemSwitch(nID, bOn, false);
        }

        private void DeleteItem()
        {
			int nID = Convert.ToInt32(this.Tag.ToString());
			win_main.RequestSchedulerItemDelete(nID);
        }

        private void EditItem()
        {
			int nID = Convert.ToInt32(this.Tag.ToString());
			win_main.RequestSchedulerItemModify(nID);
        }

        /// <summary>
        /// Remembered so OnMouseLeave can return to the selected color.
        /// </summary>
        private bool bSelected = false;
		/// <summary>
		/// Animates the background over 0.1 s. While the pointer is over the row the hover color
		/// wins, so a selection change under the mouse shows only after the mouse leaves.
		/// </summary>
		public void SetSelectedState(bool bSelected)
		{
			this.bSelected = bSelected;
            System.Windows.Media.Animation.ColorAnimation colorAnimation = new ColorAnimation();
            colorAnimation.To = IsMouseEntered ? brush_Over.Color : (bSelected ? brush_Selected.Color : System.Windows.Media.Brushes.Transparent.Color);
            colorAnimation.Duration = new Duration(TimeSpan.FromSeconds(0.1));

            System.Windows.Media.Animation.Storyboard storyboard = new System.Windows.Media.Animation.Storyboard();
            // "(0).(1)" resolves to Background.Color, so Background must hold a SolidColorBrush,
            // as the XAML's Transparent value does.
            System.Windows.PropertyPath propertyPath = new PropertyPath("(0).(1)", new DependencyProperty[] { Control.BackgroundProperty, SolidColorBrush.ColorProperty });
            Storyboard.SetTargetProperty(storyboard, propertyPath);
            storyboard.Children.Add(colorAnimation);

            storyboard.Begin(this);
        }

        /// <summary>
        /// Set by OnMouseEnter and cleared by OnMouseLeave so that SetSelectedState doesn't replace
        /// the hover color.
        /// </summary>
        bool IsMouseEntered = false;

		protected override void OnMouseEnter(MouseEventArgs e)
		{
            IsMouseEntered = true;

            System.Windows.Media.Animation.ColorAnimation colorAnimation = new ColorAnimation();
            colorAnimation.To = brush_Over.Color;
            colorAnimation.Duration = new Duration(TimeSpan.FromSeconds(0.1));

            System.Windows.Media.Animation.Storyboard storyboard = new System.Windows.Media.Animation.Storyboard();
            System.Windows.PropertyPath propertyPath = new PropertyPath("(0).(1)", new DependencyProperty[] { Control.BackgroundProperty, SolidColorBrush.ColorProperty });
            Storyboard.SetTargetProperty(storyboard, propertyPath);
            storyboard.Children.Add(colorAnimation);

            storyboard.Begin(this);
			base.OnMouseEnter(e);
		}

		protected override void OnMouseLeave(MouseEventArgs e)
		{
            IsMouseEntered = false;
			
            System.Windows.Media.Animation.ColorAnimation colorAnimation = new ColorAnimation();
            // On leave the row falls back to the selected color or to transparent, depending on
            // bSelected.
            colorAnimation.To = bSelected ? brush_Selected.Color : System.Windows.Media.Brushes.Transparent.Color;
            colorAnimation.Duration = new Duration(TimeSpan.FromSeconds(0.1));

            System.Windows.Media.Animation.Storyboard storyboard = new System.Windows.Media.Animation.Storyboard();
            System.Windows.PropertyPath propertyPath = new PropertyPath("(0).(1)", new DependencyProperty[] { Control.BackgroundProperty, SolidColorBrush.ColorProperty });
            Storyboard.SetTargetProperty(storyboard, propertyPath);
            storyboard.Children.Add(colorAnimation);

            storyboard.Begin(this);
            base.OnMouseLeave(e);
        }

		protected override void OnMouseDown(MouseButtonEventArgs e)
		{
			base.OnMouseDown(e);
		}

		/// <summary>
		/// Animates area_delete from its current width to 30 when editing, or to 0 otherwise, so a
		/// call made midway through a slide continues from where it is. With bAnimation false the
		/// duration is zero and the width jumps.
		/// </summary>
		public void SetEditMode(bool bEditMode = true, bool bAnimation = true)
		{
            DoubleAnimation doubleAnimation = new DoubleAnimation();
			doubleAnimation.Duration = bAnimation ? new Duration(TimeSpan.FromSeconds(0.2)) : new Duration(TimeSpan.FromSeconds(0.0));

			doubleAnimation.From = area_delete.ActualWidth;
			doubleAnimation.To = bEditMode ? 30 : 0;
			doubleAnimation.AccelerationRatio = 0.7;
			doubleAnimation.DecelerationRatio = 0.2;

            Storyboard storyboard = new Storyboard();
            PropertyPath propertyPath = new PropertyPath(FrameworkElement.WidthProperty);
            Storyboard.SetTargetProperty(storyboard, propertyPath);
			storyboard.Children.Add(doubleAnimation);

            storyboard.Begin(this.area_delete);
		}

        private void Button_Delete(object sender, RoutedEventArgs e)
        {
            Request_Delete();
        }

        /// <summary>
        /// Hands the control itself to the main window, whereas DeleteItem passes only the ID from
        /// Tag.
        /// </summary>
        private void Request_Delete()
        {
            win_main.Request_SchedulerItemDelete(this);
        }
    }
}
