/*
 * Callback raised once the scheduler add dialog has opened.
 */
namespace WpfApplication
{
    internal interface IWin_SchedulerAddDlgNotifier
    {
        void IWin_SchedulerAddDlgOpened();
    }
}
