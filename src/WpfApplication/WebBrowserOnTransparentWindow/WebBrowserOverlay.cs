/*
 * A web browser does not draw inside a window with transparency, so it lives in a plain borderless
 * window owned by the placement target's window and kept over the target's screen rectangle. It
 * shows and hides with the owner, closes with it, and tells an IWebBrowserOverlayNotifier owner
 * when it is activated or deactivated.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace WebBrowserOnTransparentWindow
{
    public class WebBrowserOverlay
    {
        Window _owner;
        FrameworkElement _placementTarget;
        Window _browserWindow;
        bool bClosed = false;

        public WebBrowser WebBrowser { get; }

        public WebBrowserOverlay(FrameworkElement placementTarget)
        {
            _placementTarget = placementTarget;
            _owner = Window.GetWindow(placementTarget);
            WebBrowser = new WebBrowser();
            _browserWindow = new Window
            {
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                Owner = _owner,
                Content = WebBrowser
            };

            var notifier = _owner as IWebBrowserOverlayNotifier;
            if (notifier != null)
            {
                _browserWindow.Activated += delegate { notifier.OnBrowserActivated(); };
                _browserWindow.Deactivated += delegate { notifier.OnBrowserDeActivated(); };
            }
            _browserWindow.Closed += delegate { bClosed = true; };
            _owner.LocationChanged += delegate { OnSizeLocationChanged(); };
            _placementTarget.SizeChanged += delegate { OnSizeLocationChanged(); };
            _owner.IsVisibleChanged += delegate { ShowWithOwner(); };
            ShowWithOwner();
        }

        private void ShowWithOwner()
        {
            if (bClosed)
                return;
            if (_owner.IsVisible)
            {
                _browserWindow.Show();
                OnSizeLocationChanged();
            }
            else
            {
                _browserWindow.Hide();
            }
        }

        private void OnSizeLocationChanged()
        {
            var source = PresentationSource.FromVisual(_placementTarget);
            if (bClosed || (source == null))
                return;

            // PointToScreen gives device pixels; Left and Top are in DPI-scaled units.
            Point pt = source.CompositionTarget.TransformFromDevice.Transform(_placementTarget.PointToScreen(new Point()));
            _browserWindow.Left = pt.X;
            _browserWindow.Top = pt.Y;
            _browserWindow.Width = _placementTarget.ActualWidth;
            _browserWindow.Height = _placementTarget.ActualHeight;
        }
    }
}
