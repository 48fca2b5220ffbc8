/*
 * Decides at startup whether this copy runs. It looks for another copy of the same executable that
 * has a main window, handles the kill and programme-address switches, then keeps at most one copy
 * alive through a named mutex. Windows later call SetLang, GetLang and SetTheme, which merge
 * resource dictionaries into the application resources; dictionaries merged later win key lookups,
 * so each call overrides keys from earlier ones.
 */
using System.Windows;
using WebBrowserOnTransparentWindow;
using System.Threading;
using System.IO;
using System.Diagnostics;
using System.IO.Pipes;
using System.Security.Principal;
using System.Security.AccessControl;
using System;

namespace WpfApplication
{
    /// <summary>
    /// App.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class App : Application
    {
        public const int WM_USER = 0x0400;
        /// <summary>
        /// WM_USER is the Win32 base for private window messages, so this is 0x0400 + 2 = 0x0402.
        /// </summary>
        public const int UM_REQUESTEXECUTE = WM_USER + 2;

        /// <summary>
        /// Held in a field so the owned mutex stays referenced for the life of the process.
        /// </summary>
        private Mutex mutex = null;
        /// <summary>
        /// Set only by ForceExitApp, so GetForceExitApp tells other code that startup ended the
        /// application.
        /// </summary>
        bool bForceExitApp = false;
        THEME mytheme = THEME.THEME_DEFAULT;

        protected override void OnStartup(StartupEventArgs e)
        {
            // Registered on the whole AppDomain, so exceptions left unhandled on any thread reach
            // HandleException.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(HandleException);

			Process preProcess = null;
			Process currentProcess = Process.GetCurrentProcess();

			// The first match wins: same process name, a different Id, and a non-zero main window
			// handle, so copies without a main window are skipped.
			foreach(Process process in Process.GetProcesses())
			{
				if(process.ProcessName == currentProcess.ProcessName && 
				   process.Id != currentProcess.Id &&
				   process.MainWindowHandle != IntPtr.Zero)
				{
					preProcess = process;
					break;
				}
			}
            if (e.Args.Length > 0)
            {
                // The kill switch ends the found copy if there is one, then shuts this copy down
                // and returns before the mutex is created.
                if (e.Args[0] == "/Kill")
                {
                    if (preProcess != null)
                    {
                        preProcess.Kill();
                    }
                    ForceExitApp();
                    return;
                }
                else if (e.Args[0] == "/radiko")
                {
                    // The address is the second argument; when only the switch is given, nothing
                    // is sent. After sending, control falls through to the mutex check like a
                    // normal start.
                    if (e.Args.Length >= 2)
                    {
                        string publishedURL = e.Args[1];
                        if (preProcess != null)
                        {
                            if (preProcess.MainWindowHandle != IntPtr.Zero)
                            {
                                MessageHelper mh = new MessageHelper();
                                // The window handle is cast to int, and the address is sent tagged
                                // with MCDT_RADIKO as its type code.
                                mh.sendWindowsStringMessage((int)preProcess.MainWindowHandle, (int)MYCOPYDATATYPE.MCDT_RADIKO, publishedURL);
                            }
                        }
                    }
                }
            }

			string mutexName = "LordaZa_Wpf";
            try
            {
				// Created without initial ownership; ownership is taken by the zero-timeout
				// WaitOne below.
				mutex = new Mutex(false, mutexName);
            }
            catch (Exception)
            {
                ForceExitApp();
                return;
            }

			// A zero timeout tests without blocking. False means another process owns the mutex,
			// so this copy shuts down; true means this copy now owns it and startup continues
			// through base.OnStartup.
			if (mutex.WaitOne(0, false) == false)
			{
                ForceExitApp();
			}
			else
			{
				base.OnStartup(e);
			}
        }

        private void HandleException(Object sender, UnhandledExceptionEventArgs e)
        {
            MessageBox.Show(e.ExceptionObject.ToString());
        }

        private void ForceExitApp()
        {
            bForceExitApp = true;
            Application.Current.Shutdown();
        }

        public bool GetForceExitApp()
        {
            return bForceExitApp;
        }

        #region Language Function
        public void SetLang(Lang lang)
        {
            // Default culture. CHT, CHS, RUS, ESP and ETC have empty cases, so they keep en-US.
            string strCulture = "en-US";
            switch (lang)
            {
                case Lang.KOR:
                    strCulture = "ko-KR";
                    break;
                case Lang.JPN:
                    strCulture = "ja-JP";
                    break;
                case Lang.ENG:
                    strCulture = "en-US";
                    break;
                case Lang.CHT:
                    break;
                case Lang.CHS:
                    break;
                case Lang.RUS:
                    break;
                case Lang.ESP:
                    break;
                case Lang.ETC:
                    break;
            }

            SetLang(strCulture);
        }

        public void SetLang(string strUICulture)
        {
            // Changes the UI culture of the calling thread only; GetLang reads it back, so both
            // must run on the same thread to agree.
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(
                strUICulture);

            ResourceDictionary resource = new ResourceDictionary();
            // For example, "ja-JP" loads .\Lang\ja-JP.xaml relative to the application.
            string strFile = string.Format(@".\Lang\{0}.xaml", strUICulture);
            resource.Source = new Uri(strFile, UriKind.Relative);
            Application.Current.Resources.MergedDictionaries.Add(resource);

            // LordaZa 의 경로에 Lang언어window에 입력하였던 새로만든 언어xaml을 가져오기 위해 추가한 코드
            string strPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            strPath = System.IO.Path.Combine(strPath, "Pelvonex\\LordaZa\\lang_LordaZa.xaml");

            // When the user's language file exists in the application data folder, it is merged
            // after the built-in one, so its keys take precedence.
            if(System.IO.File.Exists(strPath))
            {
                resource = new ResourceDictionary();
                resource.Source = new Uri(strPath, UriKind.Absolute);

                Application.Current.Resources.MergedDictionaries.Add(resource);
            }
        }

        public Lang GetLang()
        {
            Lang lang = Lang.ETC;
            // Any culture name other than the three below maps to ETC.
            switch (System.Globalization.CultureInfo.CurrentUICulture.Name)
            {
                case "ko-KR":
                    lang = Lang.KOR;
                    break;
                case "ja-JP":
                    lang = Lang.JPN;
                    break;
                case "en-US":
                    lang = Lang.ENG;
                    break;
                default:
                    break;
            }

            return lang;
        }


        public string GetLangString()
        {
            string strLang = string.Empty;
            switch (GetLang())
            {
                case Lang.KOR:
                    strLang = "kor";
                    break;
                case Lang.JPN:
                    strLang = "jpn";
                    break;
                // ENG, ETC and every other value fall back to "eng".
                default:
                    strLang = "eng";
                    break;
            }

            return strLang;
        }


        public string GetBuildTypeString()
        {
            // Returns the same constant on every call.
            return "new_kor";
        }
        #endregion


        #region Theme
        public void SetTheme(THEME theme)
        {
            mytheme = theme;

            // Each call merges another design dictionary, so the latest theme's keys override
            // those of the previous theme.
            ResourceDictionary resource = new ResourceDictionary();
            string strFile = string.Empty;
            switch (theme)
            {
                case THEME.THEME_DEFAULT:
                    strFile = @".\MyControlDesign_DefaultTheme.xaml";
                    break;
                case THEME.THEME_DARK:
                    strFile = @".\MyControlDesign_DarkTheme.xaml";
                    break;
            }
            resource.Source = new Uri(strFile, UriKind.Relative);
            Application.Current.Resources.MergedDictionaries.Add(resource);
        }
        #endregion

    }
}
