/*
 * Base of the tray and menu commands: one shared instance per command type, which XAML gets
 * through the markup extension ({cmd:CommandActivate}). CanExecute is asked again whenever WPF
 * suggests a requery.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;

namespace WpfApplication.Commands
{
	public abstract class CommandBase<T> : MarkupExtension, ICommand where T : class, ICommand, new()
	{
		private static T command;
		public static T Command
		{
			get { return command ?? (command = new T()); }
		}

		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			return Command;
		}

		public event EventHandler CanExecuteChanged
		{
			add { CommandManager.RequerySuggested += value; }
			remove { CommandManager.RequerySuggested -= value; }
		}

		public abstract void Execute(object parameter);
		public abstract bool CanExecute(object parameter);

		/// <summary>
		/// The window that holds the element passed as the parameter (the tray icon), or null.
		/// </summary>
		protected Window GetTaskbarWindow(object commandParameter)
		{
			var element = commandParameter as DependencyObject;
			return (element == null) ? null : Window.GetWindow(element);
		}
	}
}
