/*
 * Window that checks for program updates and starts them through a launcher executable shipped
 * next to the application. After the window first renders, OnContentRendered starts the check on a
 * worker thread: _CheckUpdate runs the launcher with a checkversion command and waits up to 10
 * seconds. _ProcessCheckUpdateResult maps the launcher's exit code to an UPDATE_STATE, and the
 * dispatcher hands that state back to UISetting, which shows one of five panels. The update button
 * copies the launcher and its ini into a per-user AppData folder, runs the copy with a run command
 * and asks the application to shut down. A separate static check asks a web endpoint for a
 * forced-update flag.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace WpfApplication
{
    public partial class Win_Update : IWin_Draggable
    {
        /// <summary>
        /// Reports only whether some network interface is up, not whether a remote host is
        /// reachable; both checks use it to return early before touching the network or the
        /// launcher.
        /// </summary>
        public static Boolean IsConnectedToInternet()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }
        /// <summary>
        /// The single shared window; GetInstance sets it and OnClosed resets it to null, so a
        /// closed window is never handed out again.
        /// </summary>
        public static Win_Update win_this = null;

        /// <summary>
        /// Shared view model, used as the window's data context and also read and written by the
        /// static check and update methods.
        /// </summary>
        private static MainWindowViewModel vm = MainWindowViewModel.GetInstance();

        /// <summary>
        /// Lazily creates the window with no lock, so it is meant to be called from the UI thread.
        /// </summary>
        public static Win_Update GetInstance()
        {
            if (win_this == null)
            {
                win_this = new Win_Update();
            }
            return win_this;
        }

        private Win_Update()
        {
            // DataContext is set before InitializeComponent so bindings created while loading the
            // XAML resolve against the view model at once.
            this.DataContext = vm;
            InitializeComponent();
        }

        /// <summary>
        /// Synchronous variant, which blocks the caller for up to the launcher's 10-second wait.
        /// </summary>
        private void CheckUpdate()
        {
            UISetting(_CheckUpdate());
        }

        public delegate void AsyncCheckUpdateDelegate();

        /// <summary>
        /// Runs the check on a thread pool thread through the delegate's BeginInvoke, with no
        /// callback or EndInvoke; the result reaches the UI only through the dispatcher call in
        /// AsyncCheckUpdateFunc.
        /// </summary>
        private void CheckUpdateAsync()
        {
            AsyncCheckUpdateDelegate del = new AsyncCheckUpdateDelegate(AsyncCheckUpdateFunc);
            del.BeginInvoke(null, null);
        }

        private void AsyncCheckUpdateFunc()
        {
            UPDATE_STATE state = _CheckUpdate();

            // The panels may only be touched on the UI thread, so the state computed on the worker
            // thread is posted back through the window's dispatcher.
            this.Dispatcher.BeginInvoke(
                DispatcherPriority.Normal,
                new Action(delegate ()
                {
                    UISetting(state);
                })
            );
        }

        /// <summary>
        /// Returns false at once when no network interface is up; exceptions from the web request
        /// are not caught here and reach the caller.
        /// </summary>
        public static bool _CheckForceUpdate()
        {
            var result = false;

            if (IsConnectedToInternet() == false)
            {
                return result;
            }

            var useragent = "LORDAZA(x86)";
            var appentry = Application.Current as App;
            var lang = appentry.GetLangString();
            lang = lang.ToUpper(); //언어코드는 대문자로
            var build = appentry.GetBuildTypeString();
            var version = vm.str_version;
            // Language, build type and version go into the query string as they are, without
            // escaping.
            var url = string.Format("http://playinfo.pellerex.com/force_update.dalnetro?lang={0}&build={1}&version={2}", lang, build, version);

            var request = (HttpWebRequest)HttpWebRequest.Create(url);
            request.UserAgent = useragent;

            using var response = (HttpWebResponse)request.GetResponse();
            using var st = response.GetResponseStream();
            using var sr = new StreamReader(st);

            // Only the first line is compared; an empty body (null) or any other text, including
            // lowercase "true", leaves the result false.
            var readstr = sr.ReadLine();
            if (readstr == "TRUE")
            {
                result = true;
            }


            return result;
        }

        /// <summary>
        /// Every path returns a settled state: no network gives US_NOTCONNECTED without starting
        /// the launcher, while a failed start, a wait longer than 10 seconds or any exception gives
        /// US_ERR.
        /// </summary>
        public static UPDATE_STATE _CheckUpdate()
        {
            if (IsConnectedToInternet() == false)
            {
                return UPDATE_STATE.US_NOTCONNECTED;
            }

            UPDATE_STATE state = UPDATE_STATE.US_WAITING;

            var appentry = Application.Current as App;

            var lang = appentry.GetLangString();
            var agentname = "LordaZa";
            var progname = "GOMREC";

            var param = String.Format("<GRLAUNCHER_PARAM Command='checkversion' Lang='{0}' AgentName='{1}' ProgramID='{2}' ForceCheck='1' CheckMinorVersion='1' CheckBuildVersion='1' CheckDisabled='1'/>",
                                       lang, agentname, progname);

            using Process myProcess = new Process();
            // The launcher is looked up in the application's base directory, so it must sit beside
            // the executable.
            myProcess.StartInfo.FileName = AppDomain.CurrentDomain.BaseDirectory + "GrLauncher.exe";
            // The parameter string contains spaces, so it is wrapped in double quotes to reach the
            // launcher as a single argument.
            myProcess.StartInfo.Arguments = "\"" + param + "\"";

            try
            {
                if (myProcess.Start())
                {
                    if (myProcess.WaitForExit(10 * 1000)) // 런처가 끝날때까지, 10초 기다림.
                    {
                        try
                        {
                            // Reading ExitCode can throw; the inner catch turns that into US_ERR
                            // as well.
                            state = _ProcessCheckUpdateResult(myProcess.ExitCode);
                        }
                        catch
                        {
                            state = UPDATE_STATE.US_ERR;
                        }

                    }
                    else
                    {
                        // prog did not exit, timeout
                        state = UPDATE_STATE.US_ERR;
                    }
                }
                else
                {
                    // can't start prog
                    state = UPDATE_STATE.US_ERR;
                }
            }

            catch
            {
                // err!
                state = UPDATE_STATE.US_ERR;
            }

            return state;
        }

        private void ProcessCheckUpdateResult(int excode)
        {

            UISetting(_ProcessCheckUpdateResult(excode));
        }

        /// <summary>
        /// The cast through short keeps only the low 16 bits in an unchecked context; for example,
        /// exit code 65537 (0x10001) becomes 1 before the enum comparison.
        /// </summary>
        private static UPDATE_STATE _ProcessCheckUpdateResult(int excode)
        {
            ERROR_CODE code = (ERROR_CODE)(short)excode;
            UPDATE_STATE state = UPDATE_STATE.US_WAITING;

            switch (code)
            {
                case ERROR_CODE.EC_NONE:
                    state = UPDATE_STATE.US_NOUPDATE;
                    break;

                // Not installed and every kind of outdated or disabled version all lead to the
                // same need-update panel.
                case ERROR_CODE.EC_NOTINSTALLED: // fall through
                case ERROR_CODE.EC_OLDVERSION:
                case ERROR_CODE.EC_MINOROLDVERSION:
                case ERROR_CODE.EC_BUILDOLDVERSION:
                case ERROR_CODE.EC_DISABLEDVERSION:
                    state = UPDATE_STATE.US_NEEDUPDATE;
                    break;

                // Any code not listed above, including ones the enum does not name, is treated as
                // an error.
                default: // EC_UPDATE_FAILED and others
                    state = UPDATE_STATE.US_ERR;
                    break;
            }

            return state;
        }

        /// <summary>
        /// Exactly one panel is made Visible in each case; the others use Hidden, which keeps their
        /// layout space, unlike Collapsed.
        /// </summary>
        private void UISetting(UPDATE_STATE state)
        {
            switch (state)
            {
                case UPDATE_STATE.US_WAITING:
                    dock_waiting.Visibility = Visibility.Visible;
                    dock_needupdate.Visibility = Visibility.Hidden;
                    dock_noupdate.Visibility = Visibility.Hidden;
                    dock_networkerror.Visibility = Visibility.Hidden;
                    dock_error.Visibility = Visibility.Hidden;
                    break;

                case UPDATE_STATE.US_NEEDUPDATE:
                    dock_waiting.Visibility = Visibility.Hidden;
                    dock_needupdate.Visibility = Visibility.Visible;
                    dock_noupdate.Visibility = Visibility.Hidden;
                    dock_networkerror.Visibility = Visibility.Hidden;
                    dock_error.Visibility = Visibility.Hidden;
                    break;

                case UPDATE_STATE.US_NOUPDATE:
                    dock_waiting.Visibility = Visibility.Hidden;
                    dock_needupdate.Visibility = Visibility.Hidden;
                    dock_noupdate.Visibility = Visibility.Visible;
                    dock_networkerror.Visibility = Visibility.Hidden;
                    dock_error.Visibility = Visibility.Hidden;
                    break;

                case UPDATE_STATE.US_NOTCONNECTED:
                    dock_waiting.Visibility = Visibility.Hidden;
                    dock_needupdate.Visibility = Visibility.Hidden;
                    dock_noupdate.Visibility = Visibility.Hidden;
                    dock_networkerror.Visibility = Visibility.Visible;
                    dock_error.Visibility = Visibility.Hidden;
                    break;

                default:
                    dock_waiting.Visibility = Visibility.Hidden;
                    dock_needupdate.Visibility = Visibility.Hidden;
                    dock_noupdate.Visibility = Visibility.Hidden;
                    dock_networkerror.Visibility = Visibility.Hidden;
                    dock_error.Visibility = Visibility.Visible;
                    break;
            }
        }

        private void UpdateProgram()
        {
            UISetting(_UpdateProgram());
        }

        /// <summary>
        /// Same launch-and-wait pattern as _CheckUpdate, but it runs a copy of the launcher from
        /// the per-user folder with a run command.
        /// </summary>
        public static UPDATE_STATE _UpdateProgram()
        {
            // The flag is set before anything can fail, so it stays true even when the launcher
            // never starts.
            vm.bUpdateFlag = true;

            UPDATE_STATE state = UPDATE_STATE.US_WAITING;

            var appentry = Application.Current as App;

            var lang = appentry.GetLangString();
            var agentname = "LordaZa";
            var progname = "GOMREC";

            var appdatafolder = System.Environment.ExpandEnvironmentVariables("%AppData%");
            // The trailing backslash matters because the file paths below are built by string
            // concatenation, not Path.Combine.
            var datafolder = System.IO.Path.Combine(appdatafolder, @"PELVONEX\LordaZa\");

            // <GRLAUNCHER_PARAM Command='run' Lang='ENU' AgentName='LordaZa' ProgramID='GOMREC' Build='1' Version='1.1.0.0'/>
            var param = String.Format("<GRLAUNCHER_PARAM Command='run' Lang='{0}' AgentName='{1}' ProgramID='{2}' SilentMessage='1' AutoInstall='0' CheckMinorVersion='1' CheckBuildVersion='1' CheckDisabled='1'/>",
                                       lang, agentname, progname);

            var orgexepath = AppDomain.CurrentDomain.BaseDirectory + "GrLauncher.exe";
            var copyexepath = datafolder + "GrLauncher.exe";

            var orginipath = AppDomain.CurrentDomain.BaseDirectory + "GrLauncher.ini";
            var copyinipath = datafolder + "GrLauncher.ini";

            try
            {
                // The old copy is deleted first because File.Copy without the overwrite flag
                // throws when the target already exists.
                File.Delete(copyexepath);
                File.Copy(orgexepath, copyexepath);

                File.Delete(copyinipath);
                File.Copy(orginipath, copyinipath);
            }
            // also catch the folder not exist error
            catch (Exception)
            {
            }

            using Process myProcess = new Process();
            ProcessStartInfo startInfo = new ProcessStartInfo();
            // The working directory is the per-user folder, so any relative paths the launcher
            // uses resolve there.
            startInfo.WorkingDirectory = datafolder;
            startInfo.FileName = copyexepath;
            startInfo.Arguments = "\"" + param + "\"";
            startInfo.CreateNoWindow = true;
            startInfo.UseShellExecute = false;
            myProcess.StartInfo = startInfo;

            try
            {
                if (myProcess.Start())
                {
                    // Shutdown is requested as soon as the launcher starts, before its exit is
                    // awaited.
                    Application.Current.Shutdown();

                    if (myProcess.WaitForExit(10 * 1000)) // 런처가 끝날때까지, 10초 기다림.
                    {
                        try
                        {
                            state = _ProcessCheckUpdateResult(myProcess.ExitCode);


                        }
                        catch
                        {
                            state = UPDATE_STATE.US_ERR;
                        }

                    }
                    else
                    {
                        // prog did not exit, timeout

                        state = UPDATE_STATE.US_ERR;

                    }
                }
                else
                {
                    // can't start prog

                    state = UPDATE_STATE.US_ERR;

                }
            }

            catch
            {
                // err!
                state = UPDATE_STATE.US_ERR;
            }

            return state;
        }

        private void Button_Close(object sender, RoutedEventArgs e)
        {
            MyClose();
        }

        /// <summary>
        /// Starting the check only after the first render means the waiting panel is already on
        /// screen while the launcher runs.
        /// </summary>
        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);

            CheckUpdateAsync();
        }

        private void Button_Click_Update(object sender, RoutedEventArgs e)
        {
            UpdateProgram();
        }

        protected override void OnClosed(EventArgs e)
        {
            // Clearing the static reference lets GetInstance build a fresh window the next time it
            // is called.
            win_this = null;

            base.OnClosed(e);
        }

        private void Button_License(object sender, RoutedEventArgs e)
        {
            // The license file is opened from the base directory, and any failure to open it is
            // swallowed.
            var lic_path = AppDomain.CurrentDomain.BaseDirectory + "License.txt";

            try
            {
                System.Diagnostics.Process.Start(lic_path);
            }
            catch
            {
            }
        }

        /// <summary>
        /// UISetting switches on these values; US_WAITING is also the initial value that the check
        /// and update methods overwrite before returning.
        /// </summary>
        public enum UPDATE_STATE : int
        {
            US_WAITING = 0,
            US_NEEDUPDATE = 1,
            US_NOUPDATE = 2,
            US_NOTCONNECTED = 3,
            US_ERR = 4
        }

    }
}
