/*
 * Commands for tray and menu bindings. Hide and Show change a window's visibility, and each is
 * enabled only in the opposite visible state. Activate brings the main window forward, Info opens
 * a dialog owned by the main window, and Exit closes the main window it gets from a view-model
 * parameter. Each Execute ends by asking WPF to requery CanExecute, so bound controls refresh
 * right away.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Controls;

namespace WpfApplication.Commands
{
	public class HideSampleWindowCommand : CommandBase<HideSampleWindowCommand>
	{
		public override void Execute(object parameter)
		{
			Window wnd = GetTaskbarWindow(parameter);
			wnd.Hide();
			// Makes bound controls re-evaluate CanExecute at once, so after hiding, Show becomes
			// enabled and Hide disabled.
			CommandManager.InvalidateRequerySuggested();
		}
		public override bool CanExecute(object parameter)
		{
			Window wnd = GetTaskbarWindow(parameter);
			// Show uses the opposite visibility test, so for a given window exactly one of the
			// pair is enabled.
			return ((wnd != null) && wnd.IsVisible);
		}
	}
	public class ShowSampleWindowCommand : CommandBase<ShowSampleWindowCommand>
	{
		public override void Execute(object parameter)
		{
			Window wnd = GetTaskbarWindow(parameter);
			wnd.Show();
			CommandManager.InvalidateRequerySuggested();
		}
		public override bool CanExecute(object parameter)
		{
			Window wnd = GetTaskbarWindow(parameter);
			return ((wnd != null) && !wnd.IsVisible);
		}
	}
	class CommandActivate : CommandBase<CommandActivate>
	{
		public override void Execute(object parameter)
		{
			var wnd = MainWindow.GetMainWindow();
			if (wnd != null) { wnd.TrayAndTaskbar(); wnd.Activate(); }
			CommandManager.InvalidateRequerySuggested();
		}
		public override bool CanExecute(object parameter)
		{
			return true;
		}
	}
	class CommandInfo : CommandBase<CommandInfo>
	{
		public override void Execute(object parameter)
		{
			var wnd = Win_Update.GetInstance();
			if (wnd != null) { wnd.MyShowDialog( MainWindow.GetMainWindow()); }
			CommandManager.InvalidateRequerySuggested();
		}
		public override bool CanExecute(object parameter)
		{
			return true;
		}
	}
	class CommandExit : CommandBase<CommandExit>
	{
		public override void Execute(object parameter)
		{
			// A parameter of any other type, including null, is ignored, and nothing is closed.
			var v_param = parameter as MainWindowViewModel;
			if (v_param != null)
			{
				var wnd = v_param.GetMainWindow();
				if (wnd != null) { wnd.Close(); }
			}
			CommandManager.InvalidateRequerySuggested();
		}
		public override bool CanExecute(object parameter)
		{
			return true;
		}
	}
}
