/*
 * Animates the button's opacity whenever its FadeTo dependency property changes: a change to
 * FadeToShow makes it visible and fades it in, and a change to FadeToHide fades it out and then
 * hides it. The static change callback hands off to the instance fade methods, and each of those
 * builds and starts its own half-second storyboard.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace WpfApplication
{
    internal class CustomFadeButton : Button
    {
        /// <summary>
        /// The default is FadeToShow, and the callback runs only when the value actually changes,
        /// so the default on its own starts no animation.
        /// </summary>
        public static readonly DependencyProperty FadeToProperty = DependencyProperty.Register(
            "FadeTo", typeof(FadeDirection), typeof(CustomFadeButton), new FrameworkPropertyMetadata(FadeDirection.FadeToShow, new PropertyChangedCallback(ChangeFadeToProperty)));

        public FadeDirection FadeTo { get { return (FadeDirection)GetValue(FadeToProperty); } set { SetValue(FadeToProperty, value); } }

        private static void ChangeFadeToProperty(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CustomFadeButton myControl = d as CustomFadeButton;

            if (myControl == null) return;

            switch ((FadeDirection)e.NewValue)
            {
                case FadeDirection.FadeToShow:
                    myControl.FadeShow();
                    break;
                case FadeDirection.FadeToHide:
                    myControl.FadeHide();
                    break;
                default:
                    break;
            }
        }

        private void FadeHide()
        {
            DoubleAnimation animation = new DoubleAnimation();
            // No From value is set, so the fade starts at the current opacity; for example, from
            // 0.4 partway through a fade-in it still takes 0.5 s to reach 0.
            animation.To = 0;
            animation.Duration = new Duration(TimeSpan.FromSeconds(0.5));

            Storyboard storyboard = new Storyboard();
            Storyboard.SetTargetProperty(storyboard, new PropertyPath(Control.OpacityProperty));
            storyboard.Children.Add(animation);
            Storyboard.SetTarget(animation, this);
            // Hidden rather than Collapsed keeps the button's layout space, and setting it only
            // after the storyboard finishes keeps the fade-out visible.
            storyboard.Completed += (s, a) => { this.Visibility = System.Windows.Visibility.Hidden; };
            storyboard.Begin();
        }

        private void FadeShow()
        {
            // The button is made visible before animating, because a hidden button would fade in
            // unseen.
            this.Visibility = System.Windows.Visibility.Visible;

            DoubleAnimation animation = new DoubleAnimation();
            animation.To = 1;
            animation.Duration = new Duration(TimeSpan.FromSeconds(0.5));

            Storyboard storyboard = new Storyboard();
            Storyboard.SetTargetProperty(storyboard, new PropertyPath(Control.OpacityProperty));
            storyboard.Children.Add(animation);
            Storyboard.SetTarget(animation, this);
            storyboard.Begin();
        }
    }
}
