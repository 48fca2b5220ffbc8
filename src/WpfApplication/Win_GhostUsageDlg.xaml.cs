/*
 * Window whose OK button closes it through MyClose, holding the shared MainWindowViewModel
 * instance fetched when it is constructed.
 */
using System.Windows;
using System.Windows.Controls;

namespace WpfApplication
{
	/// <summary>
	/// Interaction logic for Win_GhostUsageDlg.xaml
	/// </summary>
	public partial class Win_GhostUsageDlg : IWin_Draggable
	{
        MainWindowViewModel vm = null;

		public Win_GhostUsageDlg()
		{
            vm = MainWindowViewModel.GetInstance();

			this.InitializeComponent();
		}

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        private void Btn_OK(object sender, RoutedEventArgs e)
        {
            MyClose();
        }
	}
}
