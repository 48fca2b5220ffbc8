/*
 * Button sets and results for message dialogs; None is 0, so a default result is None.
 */
using System.Windows;

namespace WpfApplication
{
	public enum MessageDlgButton
	{
		OK = 0,
		OKCancel = 1,
		YesNoCancel = 2,
		YesNo = 3
	};

	public enum MessageDlgResult
	{
		None = 0,
		OK = 1,
		Cancel = 2,
		Yes = 3,
		No = 4													  
	};

	
}
