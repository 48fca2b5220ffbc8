/*
 * Pulses three rectangles as a small level indicator by animating their Height from 0 to 15 and
 * back, each bar at its own speed so they move out of step. SetAnimation(true) starts a clock for
 * every bar that has none running, and each clock's Completed handler starts a fresh one while the
 * requested state stays on. SetAnimation(false) only clears the requested state, so each bar
 * finishes its current rise and fall and then rests at 0. Both methods share the per-bar flags,
 * which keep a bar from getting a second clock.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace WpfApplication
{
    /// <summary>
    /// Con_SimpleVis.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class Con_SimpleVis : UserControl
    {
        /// <summary>
        /// The rise to 15 takes 550, 350 and 450 ms for the three bars, and with AutoReverse a full
        /// cycle is twice that: 1100, 700 and 900 ms.
        /// </summary>
        DoubleAnimation da1 = new DoubleAnimation();
        DoubleAnimation da2 = new DoubleAnimation();
        DoubleAnimation da3 = new DoubleAnimation();
        public Con_SimpleVis()
        {
            InitializeComponent();
            // HoldEnd keeps the last animated value, which after the reverse is the From value 0,
            // so a finished bar rests flat.
            da1.FillBehavior = System.Windows.Media.Animation.FillBehavior.HoldEnd;
            da1.Duration = new Duration(new TimeSpan(0, 0, 0, 0, 550));
            da1.From = 0.0;
            da1.To = 15.0;
            da1.AutoReverse = true;
            da1.RepeatBehavior = new RepeatBehavior(1);

            da2.FillBehavior = System.Windows.Media.Animation.FillBehavior.HoldEnd;
            da2.Duration = new Duration(new TimeSpan(0, 0, 0, 0, 350));
            da2.From = 0.0;
            da2.To = 15.0;
            da2.AutoReverse = true;
            da2.RepeatBehavior = new RepeatBehavior(1);

            da3.FillBehavior = System.Windows.Media.Animation.FillBehavior.HoldEnd;
            da3.Duration = new Duration(new TimeSpan(0, 0, 0, 0, 450));
            da3.From = 0.0;
            da3.To = 15.0;
            da3.AutoReverse = true;
            da3.RepeatBehavior = new RepeatBehavior(1);

            Timeline.SetDesiredFrameRate(da1, 20);
            Timeline.SetDesiredFrameRate(da2, 20);
            Timeline.SetDesiredFrameRate(da3, 20);
        }

        /// <summary>
        /// Latest clock per bar; clock_Completed compares its sender against these to tell which
        /// bar ended.
        /// </summary>
        AnimationClock clock1, clock2, clock3;

        bool bOn_backup = false;
        public void SetAnimation(bool bOn = false)
        {
            this.bOn = bOn;

            if (bOn == true)
            {
                // A bar whose flag is already set still has a running clock, so a repeated
                // SetAnimation(true) does not stack another one.
                if (bOn1 != bOn)
                {
                    clock1 = da1.CreateClock();
                    clock1.Completed += clock_Completed;
                    rect_1.ApplyAnimationClock(Rectangle.HeightProperty, clock1);
                    bOn1 = true;
                }

                if (bOn2 != bOn)
                {
                    clock2 = da2.CreateClock();
                    clock2.Completed += clock_Completed;
                    rect_2.ApplyAnimationClock(Rectangle.HeightProperty, clock2);
                    bOn2 = true;
                }

                if (bOn3 != bOn)
                {
                    clock3 = da3.CreateClock();
                    clock3.Completed += clock_Completed;
                    rect_3.ApplyAnimationClock(Rectangle.HeightProperty, clock3);
                    bOn3 = true;
                }
            }
        }
        /// <summary>
        /// bOn is the requested state; bOn1 to bOn3 mark that the matching bar has a live clock.
        /// </summary>
        bool bOn = false;
        bool bOn1 = false;
        bool bOn2 = false;
        bool bOn3 = false;
        private void clock_Completed(object sender, EventArgs e)
        {
            AnimationClock clock = sender as AnimationClock;
            if (clock == clock1)
            {
                if (bOn == true)
                {
                    clock1 = da1.CreateClock();
                    clock1.Completed += clock_Completed;
                    rect_1.ApplyAnimationClock(Rectangle.HeightProperty, clock1);
                    bOn1 = true;
                }
                else
                {
                    // bOn is false here, so the flag clears and a later SetAnimation(true) can
                    // start this bar again.
                    bOn1 = bOn;
                }

            }

            else if (clock == clock2)
            {
                if (bOn == true)
                {
                    clock2 = da2.CreateClock();
                    clock2.Completed += clock_Completed;
                    rect_2.ApplyAnimationClock(Rectangle.HeightProperty, clock2);
                    bOn2 = true;
                }
                else
                {
                    bOn2 = bOn;
                }
            }

            else if (clock == clock3)
            {
                if (bOn == true)
                {
                    clock3 = da3.CreateClock();
                    clock3.Completed += clock_Completed;
                    rect_3.ApplyAnimationClock(Rectangle.HeightProperty, clock3);
                    bOn3 = true;
                }
                else
                {
                    bOn3 = bOn;
                }
            }
        }

        public void On(bool b)
        {
        }
    }
}
