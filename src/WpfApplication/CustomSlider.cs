/*
 * A slider that captures the mouse itself while the user presses and drags on it, so
 * IsMouseCaptured tells that the user is seeking. The value follows the cursor across the width.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace WpfApplication
{
    public class CustomSlider : Slider
    {
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            // Handled, so the thumb does not take the capture for its own drag.
            CaptureMouse();
            SetValueAtCursor(e);
            e.Handled = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (IsMouseCaptured)
                SetValueAtCursor(e);
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
            if (IsMouseCaptured)
                ReleaseMouseCapture();
        }

        private void SetValueAtCursor(MouseEventArgs e)
        {
            if (ActualWidth > 0)
            {
                double fRatio = Math.Max(0.0, Math.Min(1.0, e.GetPosition(this).X / ActualWidth));
                Value = Minimum + (Maximum - Minimum) * fRatio;
            }
        }
    }
}
