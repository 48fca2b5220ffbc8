/*
 * Callbacks for when the web browser overlay is activated and deactivated.
 */
namespace WebBrowserOnTransparentWindow
{
    public interface IWebBrowserOverlayNotifier
    {
        void OnBrowserActivated();
        void OnBrowserDeActivated();
    }
}
