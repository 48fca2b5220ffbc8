/*
 * Runs the main recorder window, which drives a native controller (the static gomrec) and shares a
 * static view model (vm) that holds settings and recording state. On load it keeps the window
 * hidden while it places it on the virtual screen, acts on command-line switches, wires hot keys
 * and callbacks, restores the saved recording list and then starts the controller's main timer.
 * CheckInitTest repairs persisted settings against the devices and folders present now.
 * SetControlUI turns vm.rec_state into button, focus and animation changes on the dispatcher, and
 * the ring timer redraws the recording rings. On close the window shuts its child windows, saves
 * options only if loading finished, restores the system mute state it found at startup and may
 * start a helper popup process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using CoreAudioApi;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.Devices;
using CLILordaZa;
using System.Runtime.InteropServices;
using NamespaceManaged;
using Hardcodet.Wpf.TaskbarNotification;
using System.Windows.Threading;
using System.Xml.Linq;
using System.IO;
using System.Diagnostics;
using WebBrowserOnTransparentWindow;

namespace WpfApplication
{
    /// <summary>
    /// MainWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MainWindow : IWin_Draggable, IWin_SchedulerAddDlgNotifier, IWebBrowserOverlayNotifier
    {
		/// <summary>
		/// Native controller used by every command, query and save call here; Window_Loaded calls
		/// it without a null check, so it must be set before the window loads.
		/// </summary>
		static CLordaZa gomrec;
        /// <summary>
        /// Shared view model holding persisted options (devices, encoder, filename templates,
        /// schedules) and the current recording state read by SetControlUI.
        /// </summary>
        static MainWindowViewModel vm;
        /// <summary>
        /// Instance handed out by GetMainWindow.
        /// </summary>
        static MainWindow win_main;

        /// <summary>
        /// Usage counters reported in SaveOptions through SendTrigger_Usage, each cast from uint to
        /// Int32.
        /// </summary>
        uint nRecordings = 0, nPlayings = 0, nGhostRecords = 0, nShifts = 0;

        /// <summary>
        /// Child windows that OnClosed closes when they are non-null.
        /// </summary>
        Win_GhostBtn win_ghostBtn;
        Win_Preference win_Preference;
        Win_ShutDownDlg win_Shutdown;
        Win_TargetDevice_Popup win_targetPopup;
        Win_Timer win_timer;

        /// <summary>
        /// bNeedLameMP3 enables the MP3 alert check on load; bLoaded becomes true only at the end
        /// of Window_Loaded and gates SaveOptions, so a window closed before loading finishes does
        /// not write position, size or list state.
        /// </summary>
        bool bNeedLameMP3 = false, bLoaded = false;
        /// <summary>
        /// System sound-off state read before the user's preference is applied in InitSetting;
        /// SaveOptions sends it back, so the system returns to the state it had at startup.
        /// </summary>
        bool bMuteSysSound_back = false;
        /// <summary>
        /// Width applied to the sub column on load and saved as the sub width on close.
        /// </summary>
        double fWidth_sub_back = 0d;
        /// <summary>
        /// Application data folder under the roaming ApplicationData folder, set in InitSetting;
        /// AppDataTempPath is its Temp subfolder.
        /// </summary>
        string AppDataPath;
        string AppDataTempPath;
        #region unsafe funcs

        /// <summary>
        /// The pointer refers to this method's own parameter on the stack, so it is valid only
        /// while SendCommand is running.
        /// </summary>
        unsafe private void CommandPlaySeek(float fSeekTime)
        {
            if (gomrec != null)
            {
                gomrec.SendCommand(CONTROLLER_COMMAND.CMD_PLAYSEEK, (IntPtr)(&fSeekTime), IntPtr.Zero);
            }
        }
        /// <summary>
        /// Copies the URL into unmanaged UTF-16 memory and passes that pointer as the first
        /// argument, with the mode value passed as the second.
        /// </summary>
        private void CommandRadioPlay(string strUrl, int nMode)
        {
            if (gomrec != null)
            {
                IntPtr psz = Marshal.StringToHGlobalUni(strUrl);
                gomrec.SendCommand(NamespaceManaged.CONTROLLER_COMMAND.CMD_RADIO_PLAY, psz, (IntPtr)nMode);
            }
        }
        /// <summary>
        /// Pause and stop carry no payload, so both pointer arguments are zero.
        /// </summary>
        private void CommandRadioPause()
        {
            if (gomrec != null)
            {
                gomrec.SendCommand(NamespaceManaged.CONTROLLER_COMMAND.CMD_RADIO_PAUSE, IntPtr.Zero, IntPtr.Zero);
            }
        }
        private void CommandRadioStop()
        {
            if (gomrec != null)
            {
                gomrec.SendCommand(NamespaceManaged.CONTROLLER_COMMAND.CMD_RADIO_STOP, IntPtr.Zero, IntPtr.Zero);
            }
        }
        #endregion

        /// <summary>
        /// Gives other windows access to the main window through the static field.
        /// </summary>
        public static MainWindow GetMainWindow()
        {
            return win_main;
        }

        #region main func

        private Stopwatch watch;
        private bool bFirstEndRec = false;
        /// <summary>
        /// dur_100ms sets the fade length used by ShowControlAnimation.
        /// </summary>
        private Duration dur_zero, dur_100ms, dur_200ms;
        /// <summary>
        /// Native window handle, taken in Window_Loaded and later used for the taskbar view and
        /// SetForegroundWindow.
        /// </summary>
        IntPtr hWnd;
        /// <summary>
        /// Drives the recording ring animation on the UI thread; InitRecAnimation sets its interval
        /// and handler, and SetControlUI starts and stops it.
        /// </summary>
        DispatcherTimer rec_timer = new DispatcherTimer();

        /// <summary>
        /// Startup sequence: position the window, show it, handle command-line switches, initialize
        /// settings and UI, restore the recording list, send the execute trigger, start the update
        /// check, then start the main timer and mark the window as loaded.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
			WriteLog("[Window_Loaded] - Begin");
            // The window stays hidden while its columns and position are set, and reappears at the
            // Show call below.
            this.Hide();
            Process curProcess = Process.GetCurrentProcess();
            // The handle exists only once the window has loaded, which is why it is read here.
            hWnd = new WindowInteropHelper(Window.GetWindow(this)).Handle;
			((System.Collections.Specialized.INotifyCollectionChanged)ListviewPlayList.Items).CollectionChanged += ListViewPlaylist_CollectionChanged;
            ((System.Collections.Specialized.INotifyCollectionChanged)ListviewScheduleList.Items).CollectionChanged += ListViewSchedulelist_CollectionChanged;

            // Setting the minimum and maximum width to the same value fixes the splitter column at
            // vm.fWidth_splitter.
            col_splitter.MinWidth = col_splitter.MaxWidth = vm.fWidth_splitter;
            col_sub.MinWidth = vm.fMinWidth_sub;
            col_sub.Width = new GridLength(fWidth_sub_back);

            // 버튼 재생
            DoubleAnimation rotAnimation = new DoubleAnimation();
            // A zero-length storyboard turns btn_listToggle to 180 degrees at once. The "(0).(1)"
            // path resolves to RenderTransform.Angle, so the button's RenderTransform must be a
            // RotateTransform.
            rotAnimation.To = 180;
            rotAnimation.Duration = new Duration(TimeSpan.FromSeconds(0));
            Storyboard story_rot = new Storyboard();
            PropertyPath path_rot = new PropertyPath("(0).(1)", new DependencyProperty[] { UIElement.RenderTransformProperty, RotateTransform.AngleProperty });
            Storyboard.SetTargetProperty(story_rot, path_rot);
            story_rot.Children.Add(rotAnimation);
            story_rot.Begin(btn_listToggle);

			if (!vm.bShowSub)
                OpenListArea(true, true);

            // A saved position of (-1, -1) means none was stored, and the window is centered.
            int nPosX = gomrec.GetPosX();
            int nPosY = gomrec.GetPosY();
            
            // The virtual screen covers all monitors. Only the saved top-left corner is tested
            // against it. Example: two 1920x1080 monitors side by side give (0,0,3840,1080); a
            // saved (2500,300) is restored, while (5000,300) is centered instead.
            // SetInsideMonitorArea then adjusts the result.
            double fScreenLeft = System.Windows.SystemParameters.VirtualScreenLeft;
                double fScreenTop = System.Windows.SystemParameters.VirtualScreenTop;
                double fScreenWidth = System.Windows.SystemParameters.VirtualScreenWidth;
                double fScreenHeight = System.Windows.SystemParameters.VirtualScreenHeight;
                Rect rcVirtualScreen = new Rect(fScreenLeft, fScreenTop, fScreenWidth, fScreenHeight);
            if (nPosX == -1 && nPosY == -1)
                CenterWindow(null);
            else
            {
                if (rcVirtualScreen.Contains(nPosX, nPosY))
                {
                    Left = nPosX;
                    Top = nPosY;
                }
                else
                {
                    CenterWindow(null);
                }
            }
            SetInsideMonitorArea();

            // check lame mp3
            if (bNeedLameMP3)
            {
                // The alert appears only when the execute count is exactly 1, and BeginInvoke runs
                // it asynchronously so loading is not blocked.
                uint uiExeCount = gomrec.GetExecuteCount();
                if (uiExeCount == 1)
                {
                    AsyncLameMP3AlertDelegate dele = new AsyncLameMP3AlertDelegate(AsyncLameMP3AlertFunc);
                    dele.BeginInvoke(null, null);
                }
            }

            // The tray icon is made visible before the window is shown, which the /tray switch
            // below relies on.
            NotifyIcon.Visibility = Visibility.Visible;

			Show();
            
            //특정 경로로부터 라디오 재생목록 가져오기
            string[] args = Environment.GetCommandLineArgs();
            // args[0] is the program path, so a length of 3 means two arguments. "/radiko <path>"
            // sends the path as a string message tagged MCDT_RADIKO to this process's main window
            // handle. A length of 2 with "/tray" calls TrayOnly. Any other count, or any other
            // first switch, is ignored.
            int nLen = args.GetLength(0);
            if (nLen >= 3)
            {
                if (args[1] == "/radiko")
                {
                    MessageHelper msgHelper = new MessageHelper();
                    msgHelper.sendWindowsStringMessage((int)curProcess.MainWindowHandle, (int)MYCOPYDATATYPE.MCDT_RADIKO, args[2]);
                }
            }
            else if (nLen == 2)
            {
                if (args[1] == "/tray")
                {
                    TrayOnly();
                }
            }
            // InitRecAnimation must run before any SetControlUI action starts rec_timer, or the
            // timer would tick with no handler attached.
            InitRecAnimation();
            InitSetting();
            InitCanvasVis();

			area_infoad.Visibility = System.Windows.Visibility.Collapsed;

            // Saved recordings are restored in their stored order, and paths that no longer exist
            // on disk are dropped silently.
            string[] list = gomrec.LoadRecLists();
            foreach (string strPath in list)
            {
                if (File.Exists(strPath))
                {
                    AddToRecListView(strPath, true);
                }
            }
            // Needs hWnd, which was read earlier in this method.
            gomrec.InitTaskbarView(hWnd);

            App app = Application.Current as App;
            Lang lang = app.GetLang();
            // Reports startup with the version string and the language enum value as an int; the
            // update check then runs asynchronously.
            gomrec.SendTrigger_Execute(vm.str_version, (int)lang);
            AsyncUpdateDelegate dele2 = new AsyncUpdateDelegate(AsyncUpdateFunc);
            dele2.BeginInvoke(null, null);

            SafeNativeMethods.SetForegroundWindow( hWnd );

            // The main timer starts only after everything else is initialized, and only then does
            // bLoaded allow OnClosed to save.
            gomrec.BeginMainTimer();
            bLoaded = true;
			WriteLog("[Window_Loaded] - End");
        }
        /// <summary>
        /// While this list is non-empty, playlist selection changes skip RefreshPlaylist.
        /// </summary>
        List<Con_Recordings> DeletingList = new List<Con_Recordings>();

        Stack<sTimerinfo> stack_radiko = new Stack<sTimerinfo>();
        private RECTIMERTYPE rectmrType = RECTIMERTYPE.RECTIMERTYPE_RECSTOP;

        private Dictionary<int, Process> processmap_srv;
        private Dictionary<int, Process> processmap_dump;

        /// <summary>
        /// Repairs persisted settings against the current machine. A stored render device is kept
        /// only if its ID matches an active endpoint by String.CompareTo returning 0; otherwise,
        /// when at least one is active, the default console endpoint replaces it. An empty stored
        /// ID also takes the default. If no active endpoints exist, the stored ID is left
        /// untouched.
        /// </summary>
        void CheckInitTest()
        {
            MMDeviceEnumerator mm = new MMDeviceEnumerator();
            MMDeviceCollection devs = null;
            bool bFind = false;

            string strTgtDevice = vm.strTargetPCSound;
            devs = mm.EnumerateAudioEndPoints(EDataFlow.eRender, EDeviceState.DEVICE_STATE_ACTIVE);
            if (devs != null)
            {
                if (strTgtDevice.Length != 0)
                {
                    for (int i = 0; i < devs.Count; i++)
                    {
                        MMDevice md = devs[i];
                        string strID = md.ID;
                        if (strID.CompareTo(strTgtDevice) == 0)
                        {
                            bFind = true;
                            break;
                        }
                    }
                }
                if (!bFind)
                {
                    if (devs.Count >= 1)
                    {
                        MMDevice res = mm.GetDefaultAudioEndpoint(EDataFlow.eRender, ERole.eConsole);
                        if (res != null)
                        {
                            vm.strTargetPCSound = res.ID;
                        }
                    }
                }
            }

            // mic
            bFind = false;

            // For the microphone, an empty stored ID combined with vm.FindMic() returning false
            // sets bFind, so no default capture device is assigned and the ID stays empty.
            strTgtDevice = vm.strTargetMic;
            devs = mm.EnumerateAudioEndPoints(EDataFlow.eCapture, EDeviceState.DEVICE_STATE_ACTIVE);
            if (devs != null)
            {
                if (strTgtDevice.Length != 0)
                {
                    for (int i = 0; i < devs.Count; i++)
                    {
                        MMDevice md = devs[i];
                        string strID = md.ID;
                        if (strID.CompareTo(strTgtDevice) == 0)
                        {
                            bFind = true;
                            break;
                        }
                    }
                }
                else if (!vm.FindMic())
                {
                    bFind = true;
                }

                if (!bFind)
                {
                    if (devs.Count >= 1)
                    {
                        MMDevice res = mm.GetDefaultAudioEndpoint(EDataFlow.eCapture, ERole.eConsole);
                        if (res != null)
                        {
                            vm.strTargetMic = res.ID;
                        }
                    }
                }
            }

            // A default folder name from the "Common.programname" resource is set only when both
            // the view model and the controller have no save folder. vm.strSaveFolder is then read
            // again, and that directory is created if it is missing.
            strTgtDevice = vm.strSaveFolder;
            if (strTgtDevice.Length <= 0 && gomrec.GetSaveFolder().Length <= 0)
            {
                string str = this.FindResource("Common.programname").ToString();
                gomrec.SetDefaultSaveFolderName(str);
            }
            strTgtDevice = vm.strSaveFolder;
            if (!Directory.Exists(strTgtDevice))
            {
                Directory.CreateDirectory(strTgtDevice);
            }

            // init encoder state
            eMYENCODER enc_eng = vm.enc.codec;
            // A codec outside ENCODER_BEGIN..ENCODER_FINISH falls back to MP3.
            int quality_index = vm.enc.nQualityIndex;
            if (enc_eng < eMYENCODER.ENCODER_BEGIN || eMYENCODER.ENCODER_FINISH < enc_eng)
            {
                enc_eng = eMYENCODER.ENCODER_MP3;
            }

            // Valid quality indexes and defaults per codec: WAV 0–7 (default 6), MP3 0–13 (default
            // 9), AAC 0–7 (default 3), WMA 0–10 (default 4). Example: MP3 with index 15 becomes 9.
            // Codecs not listed keep their index unchecked.
            if (enc_eng == eMYENCODER.ENCODER_WAV)
            {
                if (quality_index < 0 || 7 < quality_index)
                {
                    quality_index = 6;
                }
            }
            else if (enc_eng == eMYENCODER.ENCODER_MP3)
            {
                if (quality_index < 0 || 13 < quality_index)
                {
                    quality_index = 9;
                }
            }
            else if (enc_eng == eMYENCODER.ENCODER_AAC)
            {
                if (quality_index < 0 || 7 < quality_index)
                {
                    quality_index = 3;
                }
            }
            else if (enc_eng == eMYENCODER.ENCODER_WMA)
            {
                if (quality_index < 0 || 10 < quality_index)
                {
                    quality_index = 4;
                }
            }
            // vm.enc is replaced as a whole, and only when the codec or index actually changed.
            if (vm.enc.codec != enc_eng || vm.enc.nQualityIndex != quality_index)
            {
                MainWindowViewModel.encinfo enc = new MainWindowViewModel.encinfo();
                enc.codec = enc_eng;
                enc.nQualityIndex = quality_index;
                vm.enc = enc;
            }
            // Each codec's stored quality in the controller is checked against the same ranges,
            // whichever codec is currently selected.
            quality_index = gomrec.GetEncoderQuality((int)eMYENCODER.ENCODER_WAV);
            if (quality_index < 0 || 7 < quality_index)
            {
                gomrec.SetEncoderQuality((int)eMYENCODER.ENCODER_WAV, 6);
            }
            quality_index = gomrec.GetEncoderQuality((int)eMYENCODER.ENCODER_MP3);
            if (quality_index < 0 || 13 < quality_index)
            {
                gomrec.SetEncoderQuality((int)eMYENCODER.ENCODER_MP3, 9);
            }
            quality_index = gomrec.GetEncoderQuality((int)eMYENCODER.ENCODER_AAC);
            if (quality_index < 0 || 7 < quality_index)
            {
                gomrec.SetEncoderQuality((int)eMYENCODER.ENCODER_AAC, 3);
            }
            quality_index = gomrec.GetEncoderQuality((int)eMYENCODER.ENCODER_WMA);
            if (quality_index < 0 || 10 < quality_index)
            {
                gomrec.SetEncoderQuality((int)eMYENCODER.ENCODER_WMA, 4);
            }

            // When no templates exist, five are read from the resources
            // "FilenameManager.sample.default1" to "...default5". Any key whose resource is empty
            // leaves a null slot. The same array becomes both the default and the current list,
            // and the index restarts at 0.
            if (vm.arrStrFilenaming.Length <= 0)
            {
                string[] arrTmp = new string[5];
                for (int i = 0; i < 5; i++)
                {
                    string strKey = "FilenameManager.sample.default" + (i + 1).ToString();
                    string str = this.FindResource(strKey).ToString();
                    if (!string.IsNullOrEmpty(str))
                    {
                        arrTmp[i] = str;
                    }
                }
                vm.arrStrDefaultFilenaming = arrTmp;
                vm.arrStrFilenaming = arrTmp;
                vm.nFilenamingIndex = 0;
            }
            else
            {
                // An out-of-range index resets to 0. Example: with 3 templates, index 5 or -1
                // becomes 0, which keeps SaveOptions' template lookup in range.
                if (vm.nFilenamingIndex < 0)
                {
                    vm.nFilenamingIndex = 0;
                }
                else if (vm.arrStrFilenaming.Length <= vm.nFilenamingIndex)
                {
                    vm.nFilenamingIndex = 0;
                }
            }

            // VS_END is exclusive: a style equal to it also resets to VS_DEFAULT.
            if (vm.vis_style < VIS_STYLE.VS_BEGIN || VIS_STYLE.VS_END <= vm.vis_style)
            {
                vm.vis_style = VIS_STYLE.VS_DEFAULT;
            }
        }

        /// <summary>
        /// Called from Window_Loaded after the window is shown and positioned. It registers hot
        /// keys and callbacks, pushes the initial UI state, fills the schedule list and applies the
        /// mute, topmost and device settings.
        /// </summary>
        void InitSetting()
        {
			WriteLog("[InitSetting] - Begin");
            RegistMyHotKeys();
            vm.f_rectime = 0;
            SetControlUI();
            RegistCallback();

            RadioRadioPlay.IsChecked = true;
            // The badge count is the number of schedule elements, and each element gets a list
            // item styled with "SimpleListBoxItem".
            MakeSchedulesBadge(vm.arr_schedulerElement.Length);

            foreach (sTimerinfo info in vm.arr_schedulerElement)
            {                
                Con_SchedulerList con = new Con_SchedulerList(info);
                con.HorizontalAlignment = HorizontalAlignment.Left;

                ListViewItem item = new ListViewItem();
                item.Content = con;
                item.Style = (Style)this.Resources["SimpleListBoxItem"];
                
                ListviewScheduleList.Items.Add(item);
            }
            // The current system sound-off state is captured first (1 means muted), so the user's
            // setting can be applied now and undone in SaveOptions.
            int mute = (int)gomrec.SendCommand2(CONTROLLER_COMMAND.CMD_GET_SYSSOUNDOFF, IntPtr.Zero, IntPtr.Zero);
            bMuteSysSound_back = (mute == 1);
            mute = vm.bMuteSysSound ? 1 : 0;
            gomrec.SendCommand(NamespaceManaged.CONTROLLER_COMMAND.CMD_SET_SYSSOUNDOFF, (IntPtr)mute, IntPtr.Zero);
            Topmost = vm.bAlwaysOnTop;
            _EndpointRefresh();


            // Path.Combine appends the fixed relative subfolders; the Temp folder is created if it
            // does not exist.
            AppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            AppDataPath = Path.Combine( AppDataPath, "Pelvonex\\LordaZa\\" );
            AppDataTempPath = Path.Combine( AppDataPath, "Temp\\" );

            DirectoryInfo di = new DirectoryInfo( AppDataTempPath );
            if (!di.Exists)
                di.Create();

            // Raises this process's priority class to RealTime.
            Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.RealTime;

			WriteLog("[InitSetting] - End");
        }

        /// <summary>
        /// Enables each device option only if that endpoint exists. It keeps the stored target when
        /// available, otherwise falls back to PC sound and then to the microphone, and shows a
        /// message when neither exists. Example: target RT_MIC with no mic but PC sound present
        /// selects PC sound. A target value matching neither case leaves the selection unchanged.
        /// </summary>
        void _EndpointRefresh()
        {
            bool bExistPC, bExistMic;
            bExistPC = vm.FindDevice( NamespaceManaged.REC_TARGET.RT_PCSOUND );
            bExistMic = vm.FindDevice( NamespaceManaged.REC_TARGET.RT_MIC );

            comboitem_pcsound.IsEnabled = bExistPC;
			comboitem_mic.IsEnabled = bExistMic;
            
			bool bCheck = false;
			
            switch (vm.enumRecTarget)
            { 
                case REC_TARGET.RT_PCSOUND:
                    if (bExistPC)
                        combo_device_target.SelectedItem = comboitem_pcsound;
                    else
                        bCheck = true;
                    break;
                case REC_TARGET.RT_MIC:
                    if (bExistMic)
                        combo_device_target.SelectedItem = comboitem_mic;
                    else
                        bCheck = true;
                    break;
            }

            if (bCheck)
            {
                if (bExistPC)
                    combo_device_target.SelectedItem = comboitem_pcsound;
                else if (bExistMic)
                    combo_device_target.SelectedItem = comboitem_mic;
                else
                    MessageDlg.Show(this, this.FindResource("Message.cannotfinddevice").ToString());
            }
        }

        /// <summary>
        /// Calls are no-ops when the element is already in the requested state, so a repeated call
        /// does not restart a fade. Showing sets Visible and then fades from 0 to 1. Hiding fades
        /// from the current opacity to 0 and changes Visibility only in Completed, to Collapsed or
        /// Hidden as requested. SnapshotAndReplace lets a new fade take over from a running one.
        /// </summary>
        void ShowControlAnimation(UIElement element, bool bShow = true, bool bHideCollapsed = false, bool bNotAnimation = false)
        {
            if (element != null)
            {
                if (bShow)
                {
                    if (element.Visibility != System.Windows.Visibility.Visible)
                    {
                        element.Visibility = System.Windows.Visibility.Visible;
                        if (!bNotAnimation)
                        {
                            DoubleAnimation opacityAnimation = new DoubleAnimation();
                            opacityAnimation.Duration = dur_100ms;
                            opacityAnimation.From = 0;
                            opacityAnimation.To = 1;
                            element.BeginAnimation(UIElement.OpacityProperty, opacityAnimation, HandoffBehavior.SnapshotAndReplace);
                        }
                    }
                }
                else
                {
                    if (element.Visibility == System.Windows.Visibility.Visible)
                    {
                        if (!bNotAnimation)
                        {
                            DoubleAnimation opacityAnimation = new DoubleAnimation();
                            opacityAnimation.Duration = dur_100ms;
                            opacityAnimation.From = element.Opacity;
                            opacityAnimation.To = 0;
                            opacityAnimation.Completed += new EventHandler((s, a) =>
                            {
                                element.Visibility = bHideCollapsed ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Hidden;
                            });
                            element.BeginAnimation(UIElement.OpacityProperty, opacityAnimation, HandoffBehavior.SnapshotAndReplace);
                        }
                        else
                            element.Visibility = bHideCollapsed ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Hidden;
                    }                        
                }
            }
        }

        /// <summary>
        /// Each call attaches another Tick handler, so calling it twice would advance the rings
        /// twice per tick.
        /// </summary>
        private void InitRecAnimation()
        {
            rec_timer.Interval = TimeSpan.FromMilliseconds(100);
            rec_timer.Tick += new EventHandler(rec_timer_Tick);
        }

        private void rec_timer_Tick(object sender, EventArgs e)
        {
            DrawRecAnimation();
        }

        /// <summary>
        /// Each tick lowers an ellipse's opacity by 0.025 and wraps it back to 1 once it drops
        /// below 0. Size follows as 60 + 60 × (1 − opacity) and stroke as 6 × opacity. Example:
        /// opacity 0.5 gives size 90 and stroke 3. One cycle takes about 41 ticks, roughly 4
        /// seconds at 100 ms. Each ellipse advances from its own opacity, so starting differences
        /// persist as phase offsets. bSizeOnly recomputes sizes without advancing.
        /// </summary>
        private void DrawRecAnimation(bool bSizeOnly = false)
        {
			double original = 60d;
				double current = 120;
				double range = current - original, opa_diff = 0.025;
            double opa;

            opa = ellipse_rec_animation_1.Opacity;
            if (!bSizeOnly)
            {
                opa -= opa_diff;
                if (opa < 0d)
                    opa = 1d;
            }
            ellipse_rec_animation_1.Opacity = opa;
            double val = original + range * (1d - opa);
            ellipse_rec_animation_1.Width = val;
            ellipse_rec_animation_1.Height = val;
            ellipse_rec_animation_1.StrokeThickness = 6d * opa;

            opa = ellipse_rec_animation_2.Opacity;
            if (!bSizeOnly)
            {
                opa -= opa_diff;
                if (opa < 0d)
                    opa = 1d;
            }
            ellipse_rec_animation_2.Opacity = opa;
            val = original + range * (1d - opa);
            ellipse_rec_animation_2.Width = val;
            ellipse_rec_animation_2.Height = val;
            ellipse_rec_animation_2.StrokeThickness = 6d * opa; 

            opa = ellipse_rec_animation_3.Opacity;
            if (!bSizeOnly)
            {
                opa -= opa_diff;
                if (opa < 0d)
                    opa = 1d;
            }
            ellipse_rec_animation_3.Opacity = opa;
            val = original + range * (1d - opa);
            ellipse_rec_animation_3.Width = val;
            ellipse_rec_animation_3.Height = val;
            ellipse_rec_animation_3.StrokeThickness = 6d * opa;

            System.Threading.Thread.Sleep(1);

        }

        /// <summary>
        /// The work is queued on the dispatcher, so callers on other threads can use this. The UI
        /// reflects vm.rec_state as it stands when the queued action runs, not when the method was
        /// called.
        /// </summary>
        public void SetControlUI()
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                switch (vm.rec_state)
                {
                    default:
                        break;

                    // Stopped: device selection and source buttons are re-enabled, focus moves
                    // from the vanishing stop button to record, the rings stop, and the
                    // pause/shift area shrinks to zero width over 0.1 s.
                    case MainWindowViewModel.RECSTATE.STATE_STOP:
                        combo_device_target.IsEnabled = true;

                        ShowControlAnimation(Btn_rec);
                        ShowControlAnimation(Btn_stop, false);
                        if (Btn_stop.IsFocused)
                            Btn_rec.Focus();


                        ShowControlAnimation(area_recanimation, false);
                        rec_timer.Stop();
                        InitCanvasVis();

                        DoubleAnimation scalingXAnimation = new DoubleAnimation();
                        scalingXAnimation.To = 0;
                        scalingXAnimation.Duration = new Duration(TimeSpan.FromSeconds(0.1));
                        scalingXAnimation.AccelerationRatio = 0.7;
                        scalingXAnimation.DecelerationRatio = 0.2;
                        Storyboard story_scalingX = new Storyboard();
                        PropertyPath path_scalingX = new PropertyPath("(0).(1)", new DependencyProperty[] { FrameworkElement.LayoutTransformProperty, ScaleTransform.ScaleXProperty });
                        Storyboard.SetTargetProperty(story_scalingX, path_scalingX);
                        story_scalingX.Children.Add(scalingXAnimation);
                        story_scalingX.Begin(area_pauseshift);

                        btn_pcsound.IsEnabled = true;
                        btn_mic.IsEnabled = true;
                        btn_timer.IsEnabled = false;

                        break;

                    // While recording is starting, the target selector is locked and the stop
                    // button appears before the REC state arrives.
                    case MainWindowViewModel.RECSTATE.STATE_BEGINREC:
                        combo_device_target.IsEnabled = false;

                        ShowControlAnimation(Btn_rec, false);
                        ShowControlAnimation(Btn_stop, true);
                        break;

                    case MainWindowViewModel.RECSTATE.STATE_REC:
                        ShowControlAnimation(Btn_rec, false);
                        ShowControlAnimation(Btn_stop, true);
                        if (Btn_rec.IsFocused)
                            Btn_stop.Focus();

                        // Pause and resume swap visibility directly without a fade, and keyboard
                        // focus follows to whichever button becomes visible.
                        bool bFocus = Btn_resume.IsFocused;
                        Btn_resume.Visibility = Visibility.Hidden;
                        Btn_pause.Visibility = Visibility.Visible;
                        if (bFocus)
                            Btn_pause.Focus();


                        ShowControlAnimation(area_recanimation);
                        rec_timer.Start();

                        // The pause/shift area expands back to full width, mirroring the shrink
                        // done in STATE_STOP.
                        scalingXAnimation = new DoubleAnimation();
                        scalingXAnimation.To = 1;
                        scalingXAnimation.Duration = new Duration(TimeSpan.FromSeconds(0.1));
                        scalingXAnimation.AccelerationRatio = 0.7;
                        scalingXAnimation.DecelerationRatio = 0.2;
                        story_scalingX = new Storyboard();
                        path_scalingX = new PropertyPath("(0).(1)", new DependencyProperty[] { FrameworkElement.LayoutTransformProperty, ScaleTransform.ScaleXProperty });
                        Storyboard.SetTargetProperty(story_scalingX, path_scalingX);
                        story_scalingX.Children.Add(scalingXAnimation);
                        story_scalingX.Begin(area_pauseshift);

                        btn_pcsound.IsEnabled = false;
                        btn_mic.IsEnabled = false;
                        btn_timer.IsEnabled = true;

                        break;

                    // Pausing stops the ring timer, so the rings freeze in place while
                    // area_recanimation stays visible.
                    case MainWindowViewModel.RECSTATE.STATE_PAUSE:
                        ShowControlAnimation(Btn_rec, false);
                        ShowControlAnimation(Btn_stop, true);
                        
                        bFocus = Btn_pause.IsFocused;
                        Btn_pause.Visibility = Visibility.Hidden;
                        Btn_resume.Visibility = Visibility.Visible;
                        if (bFocus)
                            Btn_resume.Focus();
                        
                        rec_timer.Stop();
                        break;

                    // FINISHREC and any unlisted state leave the controls as they are.
                    case MainWindowViewModel.RECSTATE.STATE_FINISHREC:
                        break;
                }
            }));
        }

        /// <summary>
        /// Refreshes each schedule element's row, found by nID. Elements with no matching row, or
        /// whose row content is not a Con_SchedulerList, are skipped.
        /// </summary>
        public void UpdateUI()
        {
            foreach (sTimerinfo info in vm.arr_schedulerElement)
            {
                ListViewItem item = FindSchedulerItem(info.nID);
                if (item != null)
                {
                    Con_SchedulerList con = item.Content as Con_SchedulerList;
                    if (con != null)
                    {
                        con.UpdateUI();
                    }
                }
            }
        }
        #endregion

        #region control event

        private void OnClickBtnRec(object sender, RoutedEventArgs e)
        {
            CommandRec();
        }

        private void OnClickRecPause(object sender, RoutedEventArgs e)
        {
            CommandRecPause();
        }

        private void OnClickBtnStop(object sender, RoutedEventArgs e)
        {
            CommandStop(false);
        }


        /// <summary>
        /// Plays the selected playlist entry's path. Nothing happens when nothing is selected or
        /// the content is not a Con_Recordings.
        /// </summary>
        private void OnClickBtnPlay(object sender, RoutedEventArgs e)
        {
            ListViewItem item = ListviewPlayList.SelectedItem as ListViewItem;
            if (item != null)
            {
                Con_Recordings rec = item.Content as Con_Recordings;
                if (rec != null)
                {
                    string strPath = rec.GetPath();
                    CommandPlay(strPath);
                }
            }
        }

        private void OnBtnClickPlayPause(object sender, RoutedEventArgs e)
        {
            CommandPlayPause();
        }

        private void OnBtnClickPlayStop(object sender, RoutedEventArgs e)
        {
            CommandPlayStop();
        }

        private void SliderPlay_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Slider slider = sender as Slider;
            if (slider != null)
            {
                // Changes of 0.5 or less send no seek. Example: a move from 10.0 to 10.3 is
                // ignored, while a jump to 12.0 seeks to 12.
                if (Math.Abs(e.NewValue - e.OldValue) > 0.5)
                {
                    float time = (float)slider.Value;
                    CommandPlaySeek(time);
                }
            }
        }

       
        /// <summary>
        /// Callbacks are unregistered before anything else is torn down. Options are saved only if
        /// loading completed. The tray icon is disposed, and the popup runs unless vm.bUpdateFlag
        /// is set.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
			WriteLog("[OnClosed] - Begin");
			UnRegistCallback();
			if( win_ghostBtn != null )
				win_ghostBtn.Close();

			

			if( win_Preference != null )
				win_Preference.Close();

			

			if( win_Shutdown != null )
				win_Shutdown.Close();

			

				if( win_targetPopup != null )
					win_targetPopup.Close();



            if (win_timer != null)
                win_timer.Close();

			

            if (bLoaded)
				SaveOptions();

            NotifyIcon?.Dispose();

			if( vm != null && !vm.bUpdateFlag )
                RunPopup();

			WriteLog("[OnClosed] - End");
			base.OnClosed(e);
        }

		/// <summary>
		/// The path array is sized to the full item count; items that are not recordings leave null
		/// slots at its end.
		/// </summary>
		private void SaveOptions()
        {
			WriteLog("[SaveOptions] - Begin");
			string[] arrList = new string[ListviewPlayList.Items.Count];
			int count = 0;
			foreach( var item in ListviewPlayList.Items )
			{
				ListViewItem lvi = item as ListViewItem;
				if( lvi != null && lvi.Content != null )
				{
					Con_Recordings rec = lvi.Content as Con_Recordings;
					if( rec != null )
					{
						 string strPath = rec.GetPath();
						 arrList[ count++ ] = strPath;
					}
				}
			}
			gomrec.SaveRecLists( arrList );
			gomrec.SetPosX( (int)Left );
			gomrec.SetPosY( (int)Top );
			gomrec.SetWidth( (uint)ActualWidth );
			gomrec.SetHeight( (uint)ActualHeight );
			// A sub column with zero actual width is saved as hidden.
			gomrec.SetShowSub( col_sub.ActualWidth != 0 );
			gomrec.SetSubWidth( (uint)fWidth_sub_back );
			gomrec.SaveOption();
			
			// Puts back the system mute state captured in InitSetting.
			int bmute = bMuteSysSound_back ? 1 : 0;
			gomrec.SendCommand( CONTROLLER_COMMAND.CMD_SET_SYSSOUNDOFF, (IntPtr)bmute, IntPtr.Zero );

			// The size is reported as "width_height", for example "640_480".
			string strWH = ActualWidth + "_" + ActualHeight;
			sTriggerInfo info = new sTriggerInfo();
			{
				info.nRecordings = (Int32)nRecordings;
				info.nPlayings = (Int32)nPlayings;
				info.nGhostUsings = (Int32)nGhostRecords;
				info.nShiftUsings = (Int32)nShifts;
				info.target = vm.enumRecTarget;
				// Relies on nFilenamingIndex being within range, which CheckInitTest enforces.
				info.strFilenameTemplate = vm.arrStrFilenaming[vm.nFilenamingIndex];
				info.vis = vm.vis_style;
				info.strWidth_Height = strWH;
			}
			gomrec.SendTrigger_Usage( info );
			WriteLog("[SaveOptions] - End");
		}

        /// <summary>
        /// Starts popup.exe from the application base directory with no window, using arguments
        /// such as "/product=gomrec /lang=&lt;lowercased language&gt; /build=&lt;build type&gt;".
        /// Any exception while starting is swallowed, so closing continues.
        /// </summary>
        private void RunPopup()
        {
			string strProduct = "gomrec";
			App app = App.Current as App;
			string strLangTmp = app.GetLangString();
			strLangTmp = strLangTmp.ToLower();
			string strBuild = app.GetBuildTypeString();
			
			string strDALNETROPopup = string.Format("/product={0} /lang={1} /build={2}", strProduct, strLangTmp, strBuild);

			try
			{
				Process process = new Process();
				ProcessStartInfo startInfo = new ProcessStartInfo();
				startInfo.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
				startInfo.FileName = "popup.exe";
				startInfo.Arguments = strDALNETROPopup;
				startInfo.CreateNoWindow = true;
				process.StartInfo = startInfo;
				process.Start();
			}
			catch(Exception)
			{
				return;
			}
        }

        #region list view event

        /// <summary>
        /// Refreshes the playlist view only when no deletion is in progress.
        /// </summary>
        private void ListviewPlayList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DeletingList.Count != 0)
                return;

            RefreshPlaylist();
        }

        #endregion

        #endregion

    }
}
