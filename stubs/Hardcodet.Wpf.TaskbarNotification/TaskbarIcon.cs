/*
 * Stand-in for Hardcodet.Wpf.TaskbarNotification (not served): the TaskbarIcon the program uses,
 * handing on to H.NotifyIcon.Wpf, and the XAML namespace the program's XAML names.
 */
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://www.hardcodet.net/taskbar", "Hardcodet.Wpf.TaskbarNotification")]

namespace Hardcodet.Wpf.TaskbarNotification
{
    public class TaskbarIcon : H.NotifyIcon.TaskbarIcon
    {
    }
}
