/*
 * Represents one recording file as a list item. It shows the file's name, creation date and
 * duration, and expands a detail area with a seek slider and play controls while singly selected.
 * Play, seek, cut, rename, delete and stop requests go to the main window, which reports playback
 * back through NotifySliderValue and NotifyPlayState. A FileSystemWatcher limited to this one file
 * follows renames, removes the item on deletion and rereads the duration on change. The
 * multi-value converter at the end yields false once any bound input is true and otherwise leaves
 * its target alone.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.IO;
using System.Windows.Media.Animation;
using System.Diagnostics;
using System.Windows.Threading;

using TagLib;
using CLILordaZa;
using NamespaceManaged;

namespace WpfApplication
{
    public partial class Con_Recordings : UserControl
    {
        /// <summary>
        /// Full path of the recording. It is replaced on rename and used for media info, playback
        /// and the explorer launch.
        /// </summary>
        string strPath;
        MainWindow win_main;
        CLordaZa gomrec;

        /// <summary>
        /// The ListViewItem hosting this control, handed back unchanged by GetTargetItem.
        /// </summary>
        ListViewItem parentItem;

        /// <summary>
        /// Background colours that the hover and selection colour animations target.
        /// </summary>
        SolidColorBrush brush_Selected = new SolidColorBrush(Color.FromArgb(255, 255, 217, 213));
        SolidColorBrush brush_Over = new SolidColorBrush(Color.FromArgb(255, 255, 195, 189));
        SolidColorBrush tag_Selected = new SolidColorBrush(Color.FromArgb(255, 249, 121, 85));
        SolidColorBrush tag_Over = new SolidColorBrush(Color.FromArgb(255, 249, 121, 85));

        /// <summary>
        /// One watcher per item. Its Filter is the bare file name, so only events for that name in
        /// the file's directory arrive.
        /// </summary>
        System.IO.FileSystemWatcher watcher = new System.IO.FileSystemWatcher();

        /// <summary>
        /// Shared 200 ms length for the height and width animations.
        /// </summary>
        Duration duration = new Duration(TimeSpan.FromMilliseconds(200));

        /// <summary>
        /// Total length in seconds from GetMediaInfo. Negative values are clamped to 0 for display,
        /// and expanding retries the read while it stays negative.
        /// </summary>
        double fTime = 0.0;

        bool bSelected = false;
        bool IsMouseEntered = false;
        /// <summary>
        /// Set just before NotifySliderValue writes the slider and cleared by the resulting
        /// ValueChanged, so that write is not echoed back as a seek.
        /// </summary>
        bool bSliderChangedFromNotify = false;
        /// <summary>
        /// Last position given to UpdateCurTimeString. Its whole-second part decides whether the
        /// label must be rebuilt.
        /// </summary>
        double fCurrentTime_back = 0.0;

        eBASSPLAYERSTATE _playstate = eBASSPLAYERSTATE.BPSTATE_STOP;
        /// <summary>
        /// Every assignment, including one repeating the current state, refreshes the button
        /// visibility.
        /// </summary>
        eBASSPLAYERSTATE playstate { get { return _playstate; } set { _playstate = value; UpdatePlayState(); } }

        /// <summary>
        /// The pause button shows only while playing. Stopped and paused both show play.
        /// </summary>
        void UpdatePlayState()
        {
            switch (playstate)
            {
                case eBASSPLAYERSTATE.BPSTATE_STOP: btn_play.Visibility = Visibility.Visible; btn_pause.Visibility = Visibility.Collapsed; break;
                case eBASSPLAYERSTATE.BPSTATE_PLAY: btn_play.Visibility = Visibility.Collapsed; btn_pause.Visibility = Visibility.Visible; break;
                case eBASSPLAYERSTATE.BPSTATE_PAUSE: btn_play.Visibility = Visibility.Visible; btn_pause.Visibility = Visibility.Collapsed; break;
            }
        }


        public Con_Recordings(string strPath, ListViewItem item)
        {
            parentItem = item;

            InitializeComponent();

            win_main = MainWindow.GetMainWindow();
            gomrec = CLordaZa.GetInstance();

            // SetPath queues its UI work on the dispatcher, so the labels fill in after the
            // constructor returns.
            SetPath(strPath);

            // Grows the item from 0 to 50. FillBehavior.Stop plus resetting Height to NaN on
            // completion returns the height to automatic layout afterwards.
            DoubleAnimation anim = new DoubleAnimation();
            anim.Duration = duration;
            anim.FillBehavior = FillBehavior.Stop;
            anim.From = 0;
            anim.To = 50;
            anim.Completed += (a, b) =>
            {
                Height = Double.NaN;
            };

            this.BeginAnimation(UserControl.HeightProperty, anim);
            // The detail area starts collapsed and only SetSelectedState animates it open.
            area_detail.Height = 0;
            select_tag.Visibility = Visibility.Hidden;



            // watcher on file 
            watcher.Path = Path.GetDirectoryName(strPath);
            // watcher_Renamed replaces this filter with the new name so later events still match
            // the file.
            watcher.Filter = Path.GetFileName(strPath);
            watcher.Renamed += new RenamedEventHandler(watcher_Renamed);
            watcher.Deleted += new FileSystemEventHandler(watcher_Deleted);
            // Watcher events arrive off the UI thread. UpdateTotalTime dispatches its own UI work,
            // so it can be called here directly.
            watcher.Changed += (a, b) =>
            {
                UpdateTotalTime();
            };
            watcher.EnableRaisingEvents = true;
        }

        void watcher_Deleted(object sender, FileSystemEventArgs e)
        {
            // Removal touches UI state, so it is marshalled to this control's dispatcher.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                win_main.Request_PlaylistItemRemove(this, true);
            }));
        }

        void watcher_Renamed(object sender, RenamedEventArgs e)
        {
            // The filter must follow the new name, or later change and delete events would be
            // missed.
            watcher.Filter = e.Name;
            SetPath(e.FullPath);
        }



        public ListViewItem GetTargetItem()
        {
            return parentItem;
        }

        public void SetPath(string strPath)
        {
            this.strPath = strPath;

            // Takes the text after the last backslash, e.g. "C:\rec\a.mp3" gives "a.mp3". With no
            // backslash, -1 + 1 keeps the whole string.
            int indexOfPath = strPath.LastIndexOf("\\");
            string strFileName = strPath.Substring(indexOfPath + 1);

            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                label_title.Text = strFileName;

                FileInfo fileInfo = new FileInfo(strPath);
                // The date shown is the file system creation time, formatted as year-month-day.
                label_date.Content = fileInfo.CreationTime.ToString("yyyy-MM-dd");

                UpdateTotalTime();
            }));
        }

        void UpdateTotalTime()
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                // If no info comes back, fTime keeps its previous value.
                sMediaInfo info = gomrec.GetMediaInfo(strPath);
                if (info != null)
                    fTime = info.duration;

                // Example: 3725.6 s truncates to 3725, giving h=1, m=2, s=5 and "1:02:05". 125 s
                // has no hour and shows "02:05".
                double fTime_safe = fTime < 0 ? 0 : fTime;
                uint nTime = (uint)(fTime_safe);
                uint nTime_h = nTime / 60 / 60;
                uint nTime_m = nTime % 3600 / 60;
                uint nTime_s = nTime % 60;

                string strTime = nTime_h >= 1 ? string.Format("{0}:{1:00}:{2:00}", nTime_h, nTime_m, nTime_s) : string.Format("{0:00}:{1:00}", nTime_m, nTime_s);
                label_time.Content = strTime;

                // The slider range becomes [0, duration] and the position resets to 0, so slider
                // values are seconds.
                SliderPlay.Minimum = 0.0f;
                SliderPlay.Maximum = fTime_safe;
                SliderPlay.MinWidth = 0.1f;
                SliderPlay.Value = 0.0f;
            }));
        }

        public string GetPath()
        {
            return strPath;
        }

        public double GetTotalTime()
        {
            return fTime;
        }

        void SliderPlay_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Slider slider = sender as Slider;
            if (slider != null)
            {
                float fValue = (float)slider.Value;
                // Mouse capture means the user is dragging. Only then, and not for a notify-driven
                // write, is a seek sent.
                if (slider.IsMouseCaptured && !bSliderChangedFromNotify)
                {
                    win_main.Request_PlaySeek(fValue);
                    UpdateCurTimeString(fValue);
                }

                // Cleared on every change so the flag covers exactly one programmatic write.
                bSliderChangedFromNotify = false;
            }
        }

        public void SetSelectedState(bool bSelected, bool bMultiSelected = false)
        {
            this.bSelected = bSelected;

            // Under multi-selection the item is highlighted but never expanded.
            bool bExtend = bMultiSelected ? false : bSelected;

            DoubleAnimation anim = new DoubleAnimation();
            anim.Duration = duration;
            anim.FillBehavior = FillBehavior.HoldEnd;
            // Starting from the current height lets a reversal mid-animation continue smoothly.
            anim.From = area_detail.ActualHeight;
            anim.AccelerationRatio = 0.8;

            if (bExtend)
            {
                anim.To = 82.0f;

               anim.Completed += (a, b) =>
                {
                    // A negative duration means it was not yet readable, so it is read again once
                    // the area is open.
                    if (fTime < 0.0)
                    {
                        UpdateTotalTime();
                    }
                };
            }
            else
            {
                anim.To = 0.0f;
                // Every collapse, including deselection, asks the main window to stop playback.
                win_main.Request_PlayStop();
            }
            area_detail.BeginAnimation(DockPanel.HeightProperty, anim);


            SliderPlay.Value = 0.0f;

            double fTime_safe = fTime < 0.0 ? 0.0 : fTime;
            uint nTime = (uint)(fTime_safe);
            uint nTime_h = nTime / 60 / 60;

            // The placeholder has the same width as the format UpdateCurTimeString will use for
            // this total duration.
            if (nTime_h >= 100)
            {
                LabelPlayTime.Content = "000:00:00";
            }
            else if (nTime_h >= 10)
            {
                LabelPlayTime.Content = "00:00:00";
            }
            else if (nTime_h >= 1)
            {
                LabelPlayTime.Content = "0:00:00";
            }
            else
            {
                LabelPlayTime.Content = "00:00";
            }


            anim = new DoubleAnimation();
            anim.Duration = duration;
            anim.FillBehavior = FillBehavior.HoldEnd;
            anim.From = label_time_dummy.ActualWidth;
            // When expanded the dummy label shrinks to zero width, otherwise it takes label_time's
            // width.
            anim.To = bExtend ? 0 : label_time.ActualWidth;
            label_time_dummy.BeginAnimation(Label.WidthProperty, anim);




            ColorAnimation colAnim = new ColorAnimation();
            // Hover colour wins over selection colour, and transparent is used when neither
            // applies.
            colAnim.To = IsMouseEntered ? brush_Over.Color : (bSelected ? brush_Selected.Color : Brushes.Transparent.Color);
            colAnim.Duration = new Duration(TimeSpan.FromSeconds(0.1));
            Storyboard storyboard = new Storyboard();
            // "(0).(1)" resolves to Background.Color, animated on this control.
            var path = new PropertyPath("(0).(1)", Control.BackgroundProperty, SolidColorBrush.ColorProperty);
            Storyboard.SetTargetProperty(storyboard, path);
            storyboard.Children.Add(colAnim);
            storyboard.Begin(this);

            select_tag.Visibility = bSelected ? Visibility.Visible : Visibility.Hidden;
            select_tag.Fill = tag_Selected;
        }



        protected override void OnMouseEnter(MouseEventArgs e)
        {
            IsMouseEntered = true;

            ColorAnimation colAnim = new ColorAnimation();
            colAnim.To = brush_Over.Color;
            colAnim.Duration = new Duration(TimeSpan.FromSeconds(0.1));
            Storyboard storyboard = new Storyboard();
            var path = new PropertyPath("(0).(1)", Control.BackgroundProperty, SolidColorBrush.ColorProperty);
            Storyboard.SetTargetProperty(storyboard, path);
            storyboard.Children.Add(colAnim);
            storyboard.Begin(this);

            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            IsMouseEntered = false;

            ColorAnimation colAnim = new ColorAnimation();
            colAnim.To = bSelected ? brush_Selected.Color : Brushes.Transparent.Color;
            colAnim.Duration = new Duration(TimeSpan.FromSeconds(0.1));
            Storyboard storyboard = new Storyboard();
            var path = new PropertyPath("(0).(1)", Control.BackgroundProperty, SolidColorBrush.ColorProperty);
            Storyboard.SetTargetProperty(storyboard, path);
            storyboard.Children.Add(colAnim);
            storyboard.Begin(this);

            base.OnMouseLeave(e);
        }

        void Request_Cut()
        {
            win_main.Request_PlaylistItemCut(this);
        }

        void Request_Rename()
        {
            win_main.Request_PlaylistItemRename(this);
        }

        void Request_Delete()
        {
            win_main.Request_PlaylistItemDelete(this, true, true);
        }

        void Request_Play(object sender, RoutedEventArgs e)
        {
            // When stopped, playback starts at the slider's current position in seconds. Otherwise
            // pause is toggled.
            if (playstate == eBASSPLAYERSTATE.BPSTATE_STOP)
                win_main.Request_Play(strPath, (float)SliderPlay.Value);
            else
                win_main.Request_PlayPause();
        }

        void Request_PlayPause(object sender, RoutedEventArgs e)
        {
            win_main.Request_PlayPause();
        }

        public void NotifySliderValue(double f)
        {
            // The slider is left alone while the user drags it.
            if (!SliderPlay.IsMouseCaptured)
            {
                double fTime_safe = fTime < 0.0 ? 0.0 : fTime;

                double fCurrentValue = SliderPlay.Value;

                double fDelta = Math.Abs(f - fCurrentValue);

                // Moves the slider only when the change exceeds about one pixel. Example: 600 s
                // over 300 px needs a delta above 2 s. With zero duration any nonzero delta
                // divides to infinity and passes.
                double fRatio = fDelta / fTime_safe;
                if (fRatio > 1.0 / SliderPlay.ActualWidth)
                {
                    bSliderChangedFromNotify = true;
                    SliderPlay.Value = f;
                }
            }


            // The time label updates even when the slider is not moved.
            UpdateCurTimeString(f);
        }

        void UpdateCurTimeString(double f)
        {
            // Rebuilds only when the whole second changes, e.g. 12.3 to 12.9 is skipped and 12.9
            // to 13.1 is not.
            if ((int)fCurrentTime_back != (int)f)
            {
                uint nCurTime = (uint)f;
                uint nCurTime_h = nCurTime / 3600;
                uint nCurTime_m = nCurTime % 3600 / 60;
                uint nCurTime_s = nCurTime % 60;

                double fTime_safe = fTime < 0.0 ? 0.0 : fTime;
                uint nTime = (uint)(fTime_safe);
                uint nTime_h = nTime / 60 / 60;

                // Hour field width follows the total duration's hours, not the current position,
                // so the label width stays steady.
                if (nTime_h >= 100)
                    LabelPlayTime.Content = String.Format("{0:000}:{1:00}:{2:00}", nCurTime_h, nCurTime_m, nCurTime_s);
                else if (nTime_h >= 10)
                    LabelPlayTime.Content = String.Format("{0:00}:{1:00}:{2:00}", nCurTime_h, nCurTime_m, nCurTime_s);
                else if (nTime_h >= 1)
                    LabelPlayTime.Content = String.Format("{0:0}:{1:00}:{2:00}", nCurTime_h, nCurTime_m, nCurTime_s);
                else
                    LabelPlayTime.Content = String.Format("{0:00}:{1:00}", nCurTime_m, nCurTime_s);
            }
            fCurrentTime_back = f;
        }

        public void NotifyPlayState(eBASSPLAYERSTATE state)
        {
            this.playstate = state;
        }

        void Button_Cut(object sender, RoutedEventArgs e)
        {
            Request_Cut();
        }

        void Button_Rename(object sender, RoutedEventArgs e)
        {
            Request_Rename();
        }

        void Button_Delete(object sender, RoutedEventArgs e)
        {
            Request_Delete();
        }

        void Button_OpenFolder(object sender, RoutedEventArgs e)
        {
            // A missing file gets a message and a list refresh instead of an explorer launch.
            if (System.IO.File.Exists(strPath) == false)
            {
                MessageDlg.Show(win_main, FindResource("Message.cannotfindfile_refresh").ToString(), "", MessageDlgButton.OK);
                win_main.RequestRefreshRecordingsList();
                return;
            }

            string strQuotedPath = "\"" + strPath + "\"";
            // "/select," opens the containing folder with the file highlighted. The quotes keep
            // paths with spaces intact.
            string strParam = "/select, " + strQuotedPath;
            Process.Start("explorer.exe", strParam);
        }

        /// <summary>
        /// Same branching as Request_Play, for callers that have no routed event.
        /// </summary>
        public void CommandPlayPause()
        {
            if (playstate == eBASSPLAYERSTATE.BPSTATE_STOP)
                win_main.Request_Play(strPath, (float)SliderPlay.Value);
            else
                win_main.Request_PlayPause();
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);

            // With Shift or Ctrl held, the event is left unhandled so multi-selection handling
            // elsewhere sees it.
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift) || Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                return;
            }

            // A click on an already selected item calls Request_PlaylistSetOff and stops the event
            // from routing further.
            if (bSelected)
            {
                win_main.Request_PlaylistSetOff();
                e.Handled = true;
            }
        }

        private void area_detail_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Hides the detail area whenever its height reaches zero.
            area_detail.Visibility = e.NewSize.Height > 0 ? Visibility.Visible : Visibility.Hidden;
        }
    }

    /// <summary>
    /// Multi-binding converter that forces false once any input is true.
    /// </summary>
    class Converter_Once : System.Windows.Data.IMultiValueConverter
    {
        object System.Windows.Data.IMultiValueConverter.Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Each value is cast to bool?, and null counts as not true.
            foreach (bool? value in values)
            {
                if (value == true)
                {
                    return false;
                }
            }

            // Binding.DoNothing leaves the target's current value unchanged.
            return System.Windows.Data.Binding.DoNothing;
        }

        /// <summary>
        /// Writes false back to every source binding, one entry per target type.
        /// </summary>
        object[] System.Windows.Data.IMultiValueConverter.ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            int iLength = targetTypes.Length;
            object[] outValue = new object[iLength];

            for (int i = 0; i < iLength; ++i)
            {
                outValue[i] = false;
            }

            return outValue;
        }
    }
}
