using System.Windows;

namespace WpfApplication
{
    /// <summary>
    /// Interaction logic for Win_GhostBtn.xaml: the small button that stays on top while the
    /// main window records from the tray. A click stops the recording and brings the main window
    /// back.
    /// </summary>
    public partial class Win_GhostBtn : Window
    {
        public Win_GhostBtn()
        {
            InitializeComponent();

            // top-right corner of the work area
            Rect r = SystemParameters.WorkArea;
            Left = r.Right - Width - 10;
            Top = r.Top + 10;
        }

        private void Btn_Stop(object sender, RoutedEventArgs e)
        {
            var win_main = MainWindow.GetMainWindow();
            if (win_main != null)
            {
                win_main.Request_RecStop();
                win_main.TrayAndTaskbar();
                win_main.Activate();
            }
        }
    }
}
