using System.Windows;

namespace WpfApplication
{
    /// <summary>
    /// Interaction logic for Win_MessageDlg.xaml. Each button stores its result and closes;
    /// closing any other way leaves None.
    /// </summary>
    public partial class Win_MessageDlg : IWin_Draggable
    {
        protected MessageDlgResult res = MessageDlgResult.None;

        public Win_MessageDlg()
        {
            InitializeComponent();
        }

        private void CloseWith(MessageDlgResult result)
        {
            res = result;
            MyClose();
        }

        private void Button_OK(object sender, RoutedEventArgs e) { CloseWith(MessageDlgResult.OK); }
        private void Button_Cancel(object sender, RoutedEventArgs e) { CloseWith(MessageDlgResult.Cancel); }
        private void Button_Yes(object sender, RoutedEventArgs e) { CloseWith(MessageDlgResult.Yes); }
        private void Button_No(object sender, RoutedEventArgs e) { CloseWith(MessageDlgResult.No); }
    }
}
