/*
 * Shows an update notice. On load it places a web browser overlay over the placement border, opens
 * the page whose address is the "UpdateAlert.url" resource, and records which button closed the
 * window. Callers construct it, show it, then read GetResult; closing without either button leaves
 * the default No.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using System.Windows.Interop;
using WebBrowserOnTransparentWindow;

namespace WpfApplication
{
    /// <summary>
    /// Win_UpdateAlert.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class Win_UpdateAlert : IWin_Draggable
    {
        MessageDlgResult res = MessageDlgResult.No;

        /// <summary>
        /// Static, so the flag passed to the most recent constructor is the one Window_Loaded sees.
        /// When it is set, the No button is relabelled with the program-exit text.
        /// </summary>
        static private bool bForceUpdate = false;
        public Win_UpdateAlert(bool _bForceUpdate = false)
        {
            bForceUpdate = _bForceUpdate;
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            WebBrowserOverlay webBrowserOverlay = new WebBrowserOverlay(_webBrowserPlacementTarget);
            System.Windows.Controls.WebBrowser webBrowser = webBrowserOverlay.WebBrowser;
            webBrowser.Navigate(new System.Uri(this.FindResource("UpdateAlert.url").ToString()));

            if (bForceUpdate)
            {
                btn_no.Content = this.FindResource("Tray.Menu.programexit").ToString();
            }
        }

        private void Btn_Yes(object sender, RoutedEventArgs e)
        {
            res = MessageDlgResult.Yes;
            MyClose();
        }

        private void Btn_No(object sender, RoutedEventArgs e)
        {
            res = MessageDlgResult.No;
            MyClose();
        }

        public MessageDlgResult GetResult()
        {
            return res;
        }
    }
}
