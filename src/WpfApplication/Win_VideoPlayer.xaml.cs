/*
 * Plays a video file chosen in an open-file dialog in a MediaElement, with play, pause and stop
 * buttons and a seek slider. A one-second DispatcherTimer moves the slider to the playback
 * position, and each change of the slider's value updates the current-time text. Dragging the
 * slider pauses the timer and playback and seeks while it moves. On release, playback resumes
 * unless it was paused or stopped. Stop closes the media and sets bClosed, which MediaOpened
 * clears and Play uses to reset the slider.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

using Microsoft.Win32;


namespace WpfApplication
{
    /// <summary>
    /// Interaction logic for Win_VideoPlayer.xaml
    /// </summary>
    public partial class Win_VideoPlayer : Window
    {
        bool bPaused = true;
        bool bClosed = false;
        DispatcherTimer timer;

        public Win_VideoPlayer()
        {
            InitializeComponent();

            this.timer = new DispatcherTimer();
            this.timer.Tick += delegate (object s, EventArgs e)
            {
                // Setting the slider here also fires OnMainSliderValueChanged, but no drag is in
                // progress, so that handler only refreshes the time text.
                this.slider_main.Value = (int)Math.Round(this.media.Position.TotalSeconds);
            };
            this.timer.Interval = TimeSpan.FromSeconds(1.0);
            this.Closed += delegate (object s, EventArgs e)
            {
                this.timer.Stop();
            };

            // Moves the window while the left button is held down on it.
            this.MouseLeftButtonDown += delegate (object s, MouseButtonEventArgs e)
            {
                this.DragMove();
            };
        }

        // 열기
        private void Button_Open(object sender, RoutedEventArgs e)
        {
            Open();
        }

        // 재생
        private void Button_Play(object sender, RoutedEventArgs e)
        {
            Play();
        }

        // 일시정지
        private void Button_Pause(object sender, RoutedEventArgs e)
        {
            Pause();
        }

        // 중지
        private void Button_Stop(object sender, RoutedEventArgs e)
        {
            Stop();
        }

        // 비디오가 열렸을 때
        private void media_MediaOpened(object sender, RoutedEventArgs e)
        {
            if (this.media.NaturalDuration.HasTimeSpan)
            {
                this.slider_main.Maximum = (int)this.media.NaturalDuration.TimeSpan.TotalSeconds;
                // Keeps the hh:mm:ss part of the TimeSpan text, so 00:03:25.5000000 becomes
                // 00:03:25.
                this.txt_fulltime.Text = this.media.NaturalDuration.TimeSpan.ToString().Substring(0, 8);
            }
            this.slider_main.IsEnabled = true;
            bClosed = false;
        }

        // 비디오가 끝났을 때
        private void media_MediaEnded(object sender, RoutedEventArgs e)
        {
            this.Stop();
        }


        bool bMainSliderMove = false;
        private void OnMainSliderPreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Only the first move with the button down pauses playback, and bMainSliderMove stops
            // later moves from repeating this until the button is released.
            if (e.LeftButton == MouseButtonState.Pressed && bMainSliderMove == false)
            {
                bMainSliderMove = true;
                if (!bClosed)
                {
                    this.timer.Stop();
                    this.media.Pause();
                }
            }
        }

        private void OnMainSliderPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            bMainSliderMove = false;
            // Resumes only if playback was running before the drag; otherwise the media stays
            // paused at the position reached while dragging.
            if (!bPaused && !bClosed)
            {
                this.media.Position = TimeSpan.FromSeconds(this.slider_main.Value);
                this.timer.Start();
                this.media.Play();
            }
        }

        private void OnMainSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (bMainSliderMove && !bClosed)
            {
                this.media.Position = TimeSpan.FromSeconds(e.NewValue);
            }

            this.txt_curtime.Text = TimeSpan.FromSeconds(e.NewValue).ToString().Substring(0, 8);
        }

        void Open()
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "비디오 파일 (*.wmv, *.avi, *.mp4)|*.wmv;*.avi;*.mp4";
            if (dialog.ShowDialog() == true)
            {
                this.media.Source = new Uri(dialog.FileName);
                this.Play();
            }
        }

        void Play()
        {
            if (bClosed)
            {
                // Stop closed the media, so the slider goes back to the start, and this also
                // resets the time text through OnMainSliderValueChanged.
                this.slider_main.Value = 0;
            }
            this.timer.Start();
            this.media.Play();
            bPaused = false;
        }

        void Pause()
        {
            this.timer.Stop();
            this.media.Pause();
            bPaused = true;
        }
        void Stop()
        {
            this.timer.Stop();
            this.media.Close();
            bClosed = true;
        }
    }
}
