/*
 * Connects the main window to the recording controller object `gomrec` in two directions. One
 * handler is registered with it and receives every controller callback. That handler unpacks the
 * callback's two pointer-sized arguments according to the command and hands them to a typed
 * handler per event. The typed handlers update view-model fields and post UI work through the
 * window's Dispatcher. A second group of Command methods sends record, stop, shift and play
 * requests back to the same controller. The `bRegistered` flag, the `stoptype` value and the
 * peak-debounce state are shared between these paths, so the order in which they are set matters.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Diagnostics;

using System.IO;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Shapes;
using System.Windows.Threading;

using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Windows.Media.Animation;
using Microsoft.VisualBasic.FileIO;

using Microsoft.Win32;
using System.Security;




namespace WpfApplication
{
    public partial class MainWindow : IWin_Draggable, IWin_SchedulerAddDlgNotifier, WebBrowserOnTransparentWindow.IWebBrowserOverlayNotifier
    {
        #region member var

        /// <summary>
        /// Set true before the handler is given to `gomrec` and false before it is removed.
        /// `CallbackFunc_Command` drops every call while it is false, so a callback arriving after
        /// `UnRegistCallback` is ignored.
        /// </summary>
        bool bRegistered;

        /// <summary>
        /// Compared against the raw peak value `f` in `CallbackFunc_VolPeak`, before the ×100
        /// scaling. Because the literal is a float widened to double, the stored value is
        /// 0.029999999329447746, not exactly 0.03.
        /// </summary>
        const double fThreshold = 0.03f;
        /// <summary>
        /// Milliseconds the peak must stay at or above `fThreshold` before the debounced state
        /// turns true. Only the rising edge is delayed; falling below the threshold clears the
        /// state at once.
        /// </summary>
        const int nWaitTime = 500;
        
        /// <summary>
        /// Debounced "input is over the threshold" state that drives `vis_simple.SetAnimation`. It
        /// is forced back to false whenever the player is in the play state.
        /// </summary>
        bool bOverThreshold_back;



        const double h_min = 170;
        const double w_min = 240;
        const double h_default = 350;
        const double w_default = 247;
        const double w_defaultsub = 247;
        /// <summary>
        /// Twice the single-panel width: 247 * 2 = 494.
        /// </summary>
        const double w_defaultopen = 247 * 2;

        bool bUseLog;
        string strLogPath;

        uint MsgMilChannelNotify;


        bool bMin;

        bool bEditmode;

        DIRECTION dir;
        AnimationType type_Vis;
        AnimationType type_time;


        enum DIRECTION
        {
            DOWN = 0,
            TOP,
            LEFT,
            RIGHT,
        }

        enum AnimationType
        {
            HIDE = 0,
            SHOW
        }


        int nTickBegin;
        int nTargetTime;
        System.Timers.Timer tmr;


        /// <summary>
        /// `CallbackFunc_EndRecording` treats every value except `STOP_ONLY` as a timer-driven stop
        /// and forces automatic file naming for it.
        /// </summary>
        enum StopType
        {
            STOP_ONLY = 0,
            STOP_BYTIMER,
            STOP_BYTIMER_PCOFF,
            STOP_BYTIMER_PROGOFF,
            STOP_BYTIMER_SLEEP,
        }
        /// <summary>
        /// Read when a recording finishes, so it must hold the reason for the stop before the
        /// controller reports the transition to the stop state.
        /// </summary>
        StopType stoptype;


        bool monitoring;

        EasyHook.LocalHook CreateConnectHook;
        IntPtr m_Lib;


        bool bRtmpSrvRunning;
        Process pro2;

        #endregion

        #region callbackRegist
        /// <summary>
        /// Does nothing when `gomrec` is null. The flag is raised before the handler is passed in,
        /// so a callback that fires during registration is not dropped.
        /// </summary>
        void RegistCallback()
        {
            if(null != gomrec)
            {
                bRegistered = true;
                gomrec.SetCallbackFunc_Command(CallbackFunc_Command);
            }
        }

        /// <summary>
        /// Clears the flag before unregistering, so any callback still in flight returns at the
        /// flag check instead of touching the window.
        /// </summary>
        void UnRegistCallback()
        {
            if (null != gomrec)
            {
                bRegistered = false;
                gomrec.UnSetCallbackFunc_Command();
            }
        }

        WebBrowserOnTransparentWindow.WebBrowserOverlay wbo;

        #endregion

        /// <summary>
        /// Single entry point for controller events. The meaning of `lParam` and `wParam` depends
        /// on `cbcmd`: float pointers for peak, record time and play time, packed integers for
        /// state changes, and a UTF-16 string pointer for radio metadata. Commands not listed fall
        /// to the default case and are ignored.
        /// </summary>
        private void CallbackFunc_Command(NamespaceManaged.CONTROLLER_CALLBACK cbcmd, IntPtr lParam, IntPtr wParam)
        {
            if (false == bRegistered)
                return;


            switch(cbcmd)
            {
                case NamespaceManaged.CONTROLLER_CALLBACK.CBCMD_VOLPEAK:
                    unsafe
                    {
                        // The float is dereferenced here, inside the callback, so only its value
                        // travels on to the handler.
                        float* peak = (float*)lParam.ToPointer();
                        CallbackFunc_VolPeak(*peak);
                    }
                    break;

                case NamespaceManaged.CONTROLLER_CALLBACK.CBCMD_STATECHANGED:
                    {
                        // `lParam` carries the new state. `wParam` packs a count in its low 31
                        // bits and an "entered automatically" flag in the top bit; for example,
                        // 0x80000003 gives nCount 3 and bByAuto true.
                        int new_state = (int)lParam;
                        int nCount = (int)wParam & 0x7FFFFFFF;
                        bool bByAuto = (((int)wParam & 0x80000000) != 0);

                        CallbackFunc_StateChanged(new_state, nCount, bByAuto);
                    }
                    break;

                case NamespaceManaged.CONTROLLER_CALLBACK.CBCMD_RECTIME:
                    unsafe
                    {
                        float* time = (float*)lParam.ToPointer();
                        CallbackFunc_RecTime(*time);
                    }
                    break;

                case NamespaceManaged.CONTROLLER_CALLBACK.CBCMD_DATAFILL:
                    unsafe
                    {
                        // The raw sample pointer is passed on as-is, and `wParam` is handed over
                        // unchanged as `nSize`.
                        short* pShortData = (short*)lParam;
                        int nSize = (int)wParam;

                        CallbackFunc_DataFill(pShortData, nSize);
                    }
                    break;

                case NamespaceManaged.CONTROLLER_CALLBACK.CBCMD_PLAYTIME:
                    unsafe
                    {
                        float* time = (float*)lParam.ToPointer();
                        CallbackFunc_PlayTime(*time);
                    }
                    break;

                case NamespaceManaged.CONTROLLER_CALLBACK.CBCMD_PLAYSTATECHANGED:
                    {
                        // `lParam` holds the player state value itself, not a pointer to it.
                        NamespaceManaged.eBASSPLAYERSTATE state = (NamespaceManaged.eBASSPLAYERSTATE)lParam;
                        CallbackFunc_PlayState(state);
                    }
                    break;

                case NamespaceManaged.CONTROLLER_CALLBACK.CMCMD_PLAYERRNOTIFY:
                    {
                        int nError = (int)lParam;
                        CallbackFunc_PlayErrNotify(nError);
                    }
                    break;

                case NamespaceManaged.CONTROLLER_CALLBACK.CBCMD_RADIOSTATECHANGED:
                    {
                        int nID = (int)lParam;
                        // For radio events, `lParam` is the radio id and `wParam` the state value;
                        // the handlers only act on id 0.
                        NamespaceManaged.eRadioState state = (NamespaceManaged.eRadioState)wParam;

                        CallbackFunc_RadioStateChanged(nID, state);
                    }
                    break;

                case NamespaceManaged.CONTROLLER_CALLBACK.CBCMD_RADIOERROR:
                    {
                        int nID = (int)lParam;
                        NamespaceManaged.eRadioError err = (NamespaceManaged.eRadioError)wParam;

                        CallbackFunc_RadioErrorNotify(nID, err);
                    }
                    break;

                case NamespaceManaged.CONTROLLER_CALLBACK.CBCMD_RADIOICYNOTIFY:
                    {
                        int nID = (int)lParam;
                        CallbackFunc_RadioIcyNotify(nID);
                    }
                    break;

                case NamespaceManaged.CONTROLLER_CALLBACK.CBCMD_RADIOMETA:
                    {
                        int nID = (int)lParam;
                        // Copies the null-terminated UTF-16 text into a managed string, so the
                        // handler can use it after the native buffer is gone. An `IntPtr.Zero`
                        // pointer yields null.
                        string str = Marshal.PtrToStringUni(wParam);

                        CallbackFunc_RadioMeta(nID, str);
                    }
                    break;

                case NamespaceManaged.CONTROLLER_CALLBACK.CBCMD_RADIOBUFFERING:
                    {
                        int nID = (int)lParam;
                        int percent = (int)wParam;

                        CallbackFunc_RadioBuffering(nID, percent);
                    }
                    break;

                case NamespaceManaged.CONTROLLER_CALLBACK.CBCMD_SCHEDULERALARM:
                    {
                        int nID = (int)lParam;
                        // `CallbackFunc_SchedulerAlarm` treats 1 as start, 2 and 3 as end, and 0
                        // as no action.
                        int type = (int)wParam;//stop or start

                        CallbackFunc_SchedulerAlarm(nID, type);     
                    }
                    break;

                case NamespaceManaged.CONTROLLER_CALLBACK.CBCMD_SHUTDOWN:
                    {
                        CallbackFunc_ShutDown();
                    }
                    break;

                case NamespaceManaged.CONTROLLER_CALLBACK.CBCMD_FAILENDPOINT:
                    {
                        CallbackFunc_FailEndpointCapture();
                    }
                    break;

                default:
                    break;
            }
        }




        bool bTray;


        System.Windows.Controls.ListViewItem LastSelectedItem;

        Process pro;



        /// <summary>
        /// Publishes the level twice: scaled ×100 into `vm.fVolPeak`, and as two-decimal text, so
        /// 0.456 gives 45.6 and "0.46". The raw value is also forwarded to the preference window,
        /// then the level is debounced for the simple visualizer.
        /// </summary>
        private void CallbackFunc_VolPeak(float f)
        {
            vm.fVolPeak = f*100;
            vm.str_volpeak = string.Format("{0:F2}", f);


            if (null != win_Preference)
            {
                win_Preference.CallbackFunc_VolPeak(f);
            }


            {
                // Example of the debounce: a rise to 0.05 starts the stopwatch, and calls within
                // 500 ms leave the state false. The first call after 500 ms stops the watch and
                // sets it true. A dip below the threshold before then does not reset the running
                // watch, so a later rise keeps counting from the first one.
                bool bOver = (f >= fThreshold);

                if (bOver != bOverThreshold_back)
                {
                    if (bOver)
                    {
                        if (false == watch.IsRunning)
                        {
                            watch.Reset();
                            watch.Start();
                        }

                        if (nWaitTime < watch.ElapsedMilliseconds)
                        {
                            watch.Stop();
                            bOverThreshold_back = bOver;
                        }
                    }
                    else
                    {
                        bOverThreshold_back = bOver;
                    }
                }

                // During playback the animation is kept off regardless of the measured level.
                if (NamespaceManaged.eBASSPLAYERSTATE.BPSTATE_PLAY == vm.playerstate)
                {
                    bOverThreshold_back = false;
                }

                if (null != vis_simple)
                {
                    // The lambda reads the field when it runs on the UI thread, so it shows the
                    // latest debounced value rather than the one current when it was queued.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        vis_simple.SetAnimation(bOverThreshold_back);

                    }));
                }
            }
        }



        /// <summary>
        /// Compares the previous `vm.rec_state` with the new state to detect transitions. BEGINREC
        /// to REC starts a task entry, and FINISHREC to STOP completes one. The check must run
        /// before `vm.rec_state` is overwritten below, or the old state is lost.
        /// </summary>
        private void CallbackFunc_StateChanged(int state_new, int nCount, bool bByAuto)
        {
            {
                if (MainWindowViewModel.RECSTATE.STATE_BEGINREC == vm.rec_state && (int)NamespaceManaged.eREC_STATE.STATE_REC == state_new)
                {
                    CallbackFunc_NewRecording(nCount);
                }
                else if (MainWindowViewModel.RECSTATE.STATE_FINISHREC == vm.rec_state && (int)NamespaceManaged.eREC_STATE.STATE_STOP == state_new)
                {
                    CallbackFunc_EndRecording(nCount);
                }

                // Casts the native state number straight into `RECSTATE`, so the two enums must
                // share numeric values. The timer window is notified only on a real change.
                if ((int)vm.rec_state != state_new)
                {
                    vm.rec_state = (MainWindowViewModel.RECSTATE)state_new;

                    if (null != win_timer)
                    {
                        win_timer.NotifyRecStateChanged(vm.rec_state);
                    }
                }



                // The mute indicator is shown only for a mute the controller entered
                // automatically; a manual mute and every other state hide it.
                bool bShowMute = false;

                if ((int)NamespaceManaged.eREC_STATE.STATE_MUTE == state_new)
                {
                    if (bByAuto)
                    {
                        bShowMute = true;
                    }
                }
                else
                {
                    bShowMute = false;
                }



                if (null != con_vis)
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        con_vis.SetMuteState(bShowMute);

                    }));
                }
            }
        }


        /// <summary>
        /// `CommandStop`, `CommandRecStop` and `CommandShift` compare this value with 0.2 to ignore
        /// requests made right after recording starts.
        /// </summary>
        private void CallbackFunc_RecTime(float time)
        {
            vm.f_rectime = time;
        }


        /// <summary>
        /// Both the connected flag and the drawing are posted to the UI thread. `DrawVis` receives
        /// the pointer when the queued action runs, so the samples behind it are read at that later
        /// time.
        /// </summary>
        private unsafe void CallbackFunc_DataFill(short* pShortData, int nSize)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                vm.bConnected = true;
                DrawVis(pShortData, nSize, false);
            }));
        }



        /// <summary>
        /// The last file path is fetched on the calling thread. Everything else runs on the UI
        /// thread: showing the path, clearing the selection on every recording row, and adding a
        /// new task entry describing the recording in progress.
        /// </summary>
        private void CallbackFunc_NewRecording(int nCount)
        {
            NamespaceManaged.sRecInfo info;
            string strFilePath = gomrec.GetLastRecFilePath();



            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                LabelTest.Content = strFilePath;


                //List deselect
                foreach (ListViewItem lv in ListviewPlayList.Items)
                {
                    Con_Recordings item = lv.Content as Con_Recordings;

                    if (null != item)
                    {
                        item.SetSelectedState(false, false);
                    }
                }

                ListviewPlayList.SelectedIndex = -1;



                //Add TaskList
                TaskStruct stTask = new TaskStruct();

                DateTime dt = DateTime.Now;

                stTask.nID = 0; //append(top) add
                stTask.nCount = nCount;
                // The task target follows the current record target: PC sound maps to the speaker
                // task type, and anything else to the microphone.
                stTask.target = vm.enumRecTarget == NamespaceManaged.REC_TARGET.RT_PCSOUND ? TaskTarget.TT_PCSPEAKER : TaskTarget.TT_MIC;

                info = gomrec.GetRecInfo_Ing();

                if (info.bUseAutoFileNaming)
                {
                    string strPath = gomrec.GetCurRecFilePath();

                    // Takes the text between the last backslash and the last dot. For
                    // "C:\rec\song.mp3", nStart is 7 and nLength is 4, giving "song".
                    int nStart = strPath.LastIndexOf("\\") + 1;
                    int nLength = strPath.LastIndexOf(".") - nStart;
                    string strName = strPath.Substring(nStart, nLength);

                    stTask.sName = strName;
                }
                else
                {
                    stTask.sName = this.FindResource("Tasks.noname").ToString();
                }



                // Local date and 24-hour time, formatted separately for the task entry.
                stTask.sDate = dt.ToString("yyyy-MM-dd");
                stTask.sTime = dt.ToString("HH:mm:ss");


                AddTaskList(stTask);



            }));
        }



        /// <summary>
        /// Reads the recording info before the record timer is cancelled. Scheduler-started
        /// recordings clear their row's "running now" flag. The stop reason in `stoptype` decides
        /// whether the finished file is force-named, and the task entry keyed by the timer id is
        /// completed on the UI thread.
        /// </summary>
        private void CallbackFunc_EndRecording(int nCount)
        {
            NamespaceManaged.sRecInfo info_rec = gomrec.GetRecInfo_Ing();
            int nID = info_rec.nTimerID;

            bool bFromScheduler = false;

            if (NamespaceManaged.eRecCaller.RC_SCHEDULER == info_rec.caller)
            {
                bFromScheduler = true;

                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    ListViewItem lv = FindSchedulerItem(nID);
                    if (null != lv)
                        ((Con_SchedulerList)lv.Content).bScheduleIsNow = false;
                }));
            }

            CancelRecordTimer();

            bool bForceAutoName = false; //when timer stop


            // All four timer stop reasons set `bForceAutoName`; a plain stop leaves it false.
            switch (stoptype)
            {
                case StopType.STOP_BYTIMER:
                    bForceAutoName = true; //when timer stop
                    break;

                case StopType.STOP_BYTIMER_SLEEP:
                    bForceAutoName = true; //when timer stop
                    break;

                case StopType.STOP_BYTIMER_PROGOFF:
                    bForceAutoName = true; //when timer stop
                    break;

                case StopType.STOP_BYTIMER_PCOFF:
                    bForceAutoName = true; //when timer stop
                    break;

                case StopType.STOP_ONLY:
                    break;
            }


            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                CompleteTaskList(nID, nCount, bFromScheduler, bForceAutoName);
            }));
        }



        /// <summary>
        /// Pushes the position to every recording row, the slider and the time label. For fTime
        /// 125.7, totalSec is 125, giving "02:05". Minutes are not wrapped at an hour, so 3725 s
        /// shows as "62:05".
        /// </summary>
        private void CallbackFunc_PlayTime(float fTime)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                foreach (ListViewItem lv in ListviewPlayList.Items)
                {
                    Con_Recordings item = lv.Content as Con_Recordings;

                    if (null != item)
                    {
                        item.NotifySliderValue(fTime);
                    }
                }

                SliderPlay.Value = fTime;


                //time slider
                uint totalSec = (uint)fTime;
                uint min = totalSec / 60;
                uint sec = (totalSec % 3600) % 60;

                LabelPlayTime.Content = string.Format("{0:00}:{1:00}", min, sec);

            }));
        }

        /// <summary>
        /// `vm.playerstate` is updated on the calling thread right away, because `CommandRec` and
        /// `CallbackFunc_VolPeak` read it. On stop, the time displays are reset to zero through
        /// `CallbackFunc_PlayTime`.
        /// </summary>
        private void CallbackFunc_PlayState(NamespaceManaged.eBASSPLAYERSTATE state)
        {
            vm.playerstate = state;

            if (NamespaceManaged.eBASSPLAYERSTATE.BPSTATE_STOP == vm.playerstate)
            {
                CallbackFunc_PlayTime(0);
            }

            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                foreach (ListViewItem lv in ListviewPlayList.Items)
                {
                    Con_Recordings item = lv.Content as Con_Recordings;

                    if (null != item)
                    {
                        item.NotifyPlayState(state);
                    }
                }
            }));
        }


        /// <summary>
        /// The error code is not inspected; every playback error shows the same "no device"
        /// message.
        /// </summary>
        private void CallbackFunc_PlayErrNotify(int err)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                string strMessage = this.FindResource("Message.cannotplay_nodevice").ToString();
                MessageDlg.Show(this, strMessage, "", MessageDlgButton.OK, null);
            }));
        }



        /// <summary>
        /// Only radio id 0 drives the labels. Stopping also clears the URL, title and name labels,
        /// while play and pause change only the state text.
        /// </summary>
        private void CallbackFunc_RadioStateChanged(int nID, NamespaceManaged.eRadioState state)
        {
            if (0 != nID)
                return;

            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                vm.nMainRadioState = state;

                switch (state)
                {
                    case NamespaceManaged.eRadioState.RS_STOP:
                        {
                            LabelRadioState.Content = "stop";

                            LabelRadioUrl.Content = string.Empty;
                            LabelRadioTitle.Content = string.Empty;
                            LabelRadioName.Content = string.Empty;
                        }
                        break;

                    case NamespaceManaged.eRadioState.RS_PLAY:
                        {
                            LabelRadioState.Content = "play";
                        }
                        break;

                    case NamespaceManaged.eRadioState.RS_PAUSE:
                        {
                            LabelRadioState.Content = "pause";
                        }
                        break;
                }
            }));
        }


        /// <summary>
        /// The radio id is not checked, and both listed errors show the same open-file message.
        /// Other error values show nothing.
        /// </summary>
        private void CallbackFunc_RadioErrorNotify(int nID, NamespaceManaged.eRadioError err)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                switch (err)
                {
                    case NamespaceManaged.eRadioError.RE_FILEOPEN:
                        string strMessage = this.FindResource("Message.alert_radio_error_openfile").ToString();
                        MessageDlg.Show(this, strMessage, "", MessageDlgButton.OK, null);
                        break;

                    case NamespaceManaged.eRadioError.RE_STREAMMINGOPEN:
                        string strMessage2 = this.FindResource("Message.alert_radio_error_openfile").ToString();
                        MessageDlg.Show(this, strMessage2, "", MessageDlgButton.OK, null);
                        break;
                }
            }));
        }

        //icy-name or icy-url for radio streaming
        private void CallbackFunc_RadioIcyNotify(int nID)
        {
            // The name and URL are fetched from `gomrec` only when the queued action runs on the
            // UI thread.
            if (0 != nID)
                return;

            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                NamespaceManaged.sIcyInfo info = gomrec.GetRadioIcyInfo();

                LabelRadioName.Content = info.strName;
                LabelRadioUrl.Content = info.strUrl;
            }));
        }

        /// <summary>
        /// `str` is already a managed copy made in `CallbackFunc_Command`, so it can be used inside
        /// the queued action.
        /// </summary>
        private void CallbackFunc_RadioMeta(int nID, string str)
        {
            if (0 != nID)
                return;

            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                LabelRadioTitle.Content = str;
            }));
        }

        /// <summary>
        /// Below 100 the percentage replaces the URL label text; 42 gives "42%". At 100 the label
        /// is left unchanged.
        /// </summary>
        private void CallbackFunc_RadioBuffering(int nID, int percent)
        {
            if (0 != nID)
                return;

            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                if (100 > percent)
                {
                    string str = percent.ToString();
                    str += "%";

                    LabelRadioUrl.Content = str;
                }
            }));
        }


        /// <summary>
        /// The timer info is looked up before posting, and unknown ids return at once. On the UI
        /// thread the matching list row is required. Start (1) marks the row and sets up the
        /// target. End (2 or 3) finalizes the file or switches the schedule off. A balloon with the
        /// schedule comment is then shown; for 0 or any other type its message stays empty.
        /// </summary>
        private void CallbackFunc_SchedulerAlarm(int nID, int type)
        {
            NamespaceManaged.sTimerinfo info = vm.GetSchedulerElement(nID);

            if (null == info)
                return;



            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                ListViewItem lv = FindSchedulerItem(nID);

                if (null != lv)
                {
                    Con_SchedulerList con = lv.Content as Con_SchedulerList;

                    if (null == con)
                        return;


                    string strMessage = "";
                    string strDescription = "";



                    switch (type)
                    {
                        case 1:
                            {
                                strMessage = this.FindResource("Message.alert_start_schedule_rec").ToString();
                                con.bScheduleIsNow = true;

                                // rec target setting
                                if (info.nTarget == NamespaceManaged.eSchedulerTarget.ST_PC) //PC_Sound
                                {
                                    vm.enumRecTarget = NamespaceManaged.REC_TARGET.RT_PCSOUND;
                                }
                                else if (info.nTarget == NamespaceManaged.eSchedulerTarget.ST_STREAMMINGADDRESS)//iCast
                                {
                                    // Only checks that some network interface is up, not that the
                                    // stream itself can be reached. Without a network the balloon
                                    // text is swapped and the row is unmarked.
                                    if (NetworkInterface.GetIsNetworkAvailable()) //Stream available when only with network connecting. 
                                    {
                                        AddTaskListStreaming(info);
                                    }
                                    else
                                    {
                                        strMessage = this.FindResource("Message.alert_network_not_abled").ToString();
                                        con.bScheduleIsNow = false;
                                    }
                                }
                                else if (info.nTarget == NamespaceManaged.eSchedulerTarget.ST_RADIOBROADCAST)//Radiko
                                {
                                    if (NetworkInterface.GetIsNetworkAvailable()) //Stream available when only with network connecting. 
                                    {
                                        PushRadikoRecord(info);
                                    }
                                    else
                                    {
                                        strMessage = this.FindResource("Message.alert_network_not_abled").ToString();
                                        con.bScheduleIsNow = false;
                                    }

                                }
                            }
                            break;

                        case 2:
                        case 3:  //3 is forced by calling stoplast
                            {
                                if (info.nTarget == NamespaceManaged.eSchedulerTarget.ST_PC) //PC_Sound
                                {
                                    // No weekday flag set means a one-time schedule, which is
                                    // switched off. A repeating one is saved again and its row
                                    // refreshed from the stored copy.
                                    if ((!info.bMon) && (!info.bTue) && (!info.bWed) && (!info.bThu) && (!info.bFri) && (!info.bSat) && (!info.bSun))
                                    {
                                        RequestSchedulerItemSwitch(nID, false, false);
                                    }
                                    else
                                    {
                                        vm.EditSchedulerElement(info);
                                        con.SetElement(vm.GetSchedulerElement(nID));
                                    }
                                }
                                else if ((info.nTarget == NamespaceManaged.eSchedulerTarget.ST_STREAMMINGADDRESS)
                                    || (info.nTarget == NamespaceManaged.eSchedulerTarget.ST_RADIOBROADCAST))//iCast
                                {
                                    CompleteTaskList(info.nID, 0);


                                    if (info.nTarget == NamespaceManaged.eSchedulerTarget.ST_RADIOBROADCAST)
                                    {
                                        FinishRadikoRecord(info);
                                    }


                                    //fileio start
                                    string strPath = info.strPath;
                                    int nCodec = info.nCodecIndex;
                                    int nQuality = info.nQualityIndex;
                                    string strFileNamingRule = info.strFileNamingRule;
                                    int nFileNamingIndex = info.nFileNamingIndex;

                                    string strFileNamingFormat = GetFileNamingStringFormat(strFileNamingRule, nFileNamingIndex);

                                    string strPostfixString = null;

                                    // The comment becomes a file-name postfix only when folder
                                    // creation is enabled; otherwise null is passed.
                                    if (info.bCreateFolder)
                                        strPostfixString = info.strComment;

                                    string strCodec = gomrec.GetEncoderCodec(nCodec);

                                    // The format string is passed by ref, so it can be changed
                                    // before the name is built below. The counter is advanced only
                                    // after the name is built, so the next file gets the next
                                    // number.
                                    bool bNumbering = vm.HasNumbering(ref strFileNamingFormat, false);
                                    // The start time is set back by the duration, so a 3600-second
                                    // schedule records a start one hour before now.
                                    vm.radioInfo = new MainWindowViewModel.programInfo { info_channel = new MainWindowViewModel.channelInfo { strName = info.strDetail }, timeStart = DateTime.Now.AddSeconds(-info.dwDuration) }; //%RN %RD of this schedule
                                    string strFileName = vm.ConversionFileFormatStringAdvance(strFileNamingFormat, MainWindowViewModel.FORMATTYPE.TYPE_FULLPATH, true, strPostfixString, strCodec, info.strComment);

                                    if (bNumbering)
                                    {
                                        vm.nLastNumbering += 1;
                                    }



                                    // The output format comes from the codec name and quality
                                    // index stored with the schedule, and `PostTreatment` receives
                                    // them together with the file name built above.
                                    NamespaceManaged.sMYSAMPLEFORMATEX sFmt = gomrec.GetFormatEx(strCodec, nQuality);



                                    int nCommand = info.nCommand;


                                    PostTreatment(info.nID, strPath, strFileName, strCodec, sFmt, nCommand);
                                    //fileio end

                                    bool bOnce = ((!info.bMon) && (!info.bTue) && (!info.bWed) && (!info.bThu) && (!info.bFri) && (!info.bSat) && (!info.bSun));

                                    if (bOnce)
                                    {
                                        RequestSchedulerItemSwitch(nID, false, false);
                                    }
                                    else
                                    {
                                        // A repeating schedule is re-read, saved and reloaded into
                                        // its row. The return exits the queued action early, so on
                                        // this path no end balloon is shown and `bScheduleIsNow`
                                        // is not cleared.
                                        NamespaceManaged.sTimerinfo tinfo = vm.GetSchedulerElement(nID);
                                        vm.EditSchedulerElement(tinfo);

                                        if (null != tinfo)
                                        {
                                            if (0 != tinfo.nID)
                                            {
                                                NamespaceManaged.sTimerinfo tinfo2 = vm.GetSchedulerElement(tinfo.nID);

                                                if (null != tinfo2)
                                                {
                                                    con.SetElement(tinfo2);
                                                }
                                                return;
                                            }
                                        }
                                    }
                                }

                                strMessage = this.FindResource("Message.alert_end_schedule_rec").ToString();
                                con.bScheduleIsNow = false;
                            }
                            break;

                        case 0:
                            break;
                    }

                    strDescription = info.strComment;

                    ShowBalloon(strMessage, strDescription, 4000, System.Windows.Controls.Primitives.PopupAnimation.Fade);
                }


            }));
        }


        /// <summary>
        /// Owner is set before Show, so the dialog stays above this window and minimizes with it.
        /// </summary>
        private void CallbackFunc_ShutDown()
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                win_Shutdown = Win_ShutDownDlg.GetInstance();
                win_Shutdown.Owner = this;
                win_Shutdown.Show();
            }));
        }



        /// <summary>
        /// Runs on the UI thread. It marks the endpoint disconnected and passes 0 to the peak
        /// handler, which drops the debounced state to false, then clears the visual canvas and
        /// reports the failure. An active recording is stopped with the force flag, though
        /// `CommandStop` still ignores it under 0.2 s of recorded time.
        /// </summary>
        private void CallbackFunc_FailEndpointCapture()
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                vm.bConnected = false;
                CallbackFunc_VolPeak(0);

                InitCanvasVis();


                string strMessage = this.FindResource("Message.failconnect").ToString();
                MessageDlg.Show(this, strMessage, "", MessageDlgButton.OK, null);


                if (MainWindowViewModel.RECSTATE.STATE_STOP != vm.rec_state)
                {
                    CommandStop(true);
                }

            }));
        }






        //Send Command
        private void CommandRec()
        {
            // if playing...



            if (NamespaceManaged.eBASSPLAYERSTATE.BPSTATE_PLAY == vm.playerstate)
            {
                // While playing, the user must confirm. No aborts recording, and Yes stops
                // playback first.
                string strMessage = this.FindResource("Message.warningrec_playing").ToString();
                MessageDlgResult result = MessageDlg.Show(this, strMessage, "", MessageDlgButton.YesNo, null);


                if (MessageDlgResult.No == result)
                {
                    return;
                }
                else
                {
                    Request_PlayStop();
                }
            }




            // An endpoint is chosen only when not already connected: loopback capture for PC
            // sound, otherwise the microphone device. An unavailable device shows a message and
            // returns before `CMD_REC` is sent.
            if (false == vm.bConnected)
            {
                bool bLoopBack = (vm.enumRecTarget == NamespaceManaged.REC_TARGET.RT_PCSOUND);
                string strDevice = (vm.enumRecTarget == NamespaceManaged.REC_TARGET.RT_PCSOUND) ? vm.strTargetPCSound : vm.strTargetMic;



                if (vm.IsAvailableDevice(vm.enumRecTarget, strDevice))
                {
                    NamespaceManaged.sEndpointInfo info = new NamespaceManaged.sEndpointInfo(strDevice, bLoopBack);
                    gomrec.SetEndpoint(info);
                }
                else
                {
                    string strMessage = this.FindResource("Message.cannotrec_nodevice").ToString();
                    MessageDlg.Show(this, strMessage, "", MessageDlgButton.OK, null);

                    return;
                }
            }

            
            DoGhostBtnClick();

            if (null != gomrec)
            {
                gomrec.SendCommand(NamespaceManaged.CONTROLLER_COMMAND.CMD_REC, IntPtr.Zero, IntPtr.Zero);
            }
        }

        private void CommandPause()
        {
            if (null != gomrec)
            {
                gomrec.SendCommand(NamespaceManaged.CONTROLLER_COMMAND.CMD_PAUSE, IntPtr.Zero, IntPtr.Zero);
            }
        }
        private void CommandRecPause()
        {
            if (null != gomrec)
            {
                gomrec.SendCommand(NamespaceManaged.CONTROLLER_COMMAND.CMD_RECPAUSE, IntPtr.Zero, IntPtr.Zero);
            }
        }

        /// <summary>
        /// `bForce` travels as `lParam` 1 or 0. The 0.2-second guard runs first, so even a forced
        /// stop is dropped that early.
        /// </summary>
        void CommandStop(bool bForce = false)
        {
            if (vm.f_rectime < 0.2)
            {
                return;
            }

            if (null != gomrec)
            {
                IntPtr ptr = bForce ? (IntPtr)1 : IntPtr.Zero;

                gomrec.SendCommand(NamespaceManaged.CONTROLLER_COMMAND.CMD_STOP, ptr, IntPtr.Zero);
            }
        }



        /// <summary>
        /// Unlike `CommandStop`, the guard applies only outside the stop state; when stopped, the
        /// command is always sent.
        /// </summary>
        private void CommandRecStop()
        {
            if ((MainWindowViewModel.RECSTATE.STATE_STOP != vm.rec_state) && (vm.f_rectime < 0.2))
            {
                return;
            }



            if (null != gomrec)
            {
                gomrec.SendCommand(NamespaceManaged.CONTROLLER_COMMAND.CMD_RECSTOP, IntPtr.Zero, IntPtr.Zero);
            }
        }



        /// <summary>
        /// `nShifts` counts only shifts actually sent to the controller.
        /// </summary>
        private void CommandShift()
        {
            if (vm.f_rectime < 0.2)
            {
                return;
            }



            if (null != gomrec)
            {
                gomrec.SendCommand(NamespaceManaged.CONTROLLER_COMMAND.CMD_SHIFT, IntPtr.Zero, IntPtr.Zero);
                nShifts++;
            }
        }




        private void CommandPlay(string strpath)
        {
            if (null != gomrec)
            {
                // The path is copied into unmanaged memory as UTF-16 and its address sent as
                // `lParam`. `nPlayings` counts each request sent.
                IntPtr ptr = Marshal.StringToHGlobalUni(strpath);

                gomrec.SendCommand(NamespaceManaged.CONTROLLER_COMMAND.CMD_PLAY, ptr, IntPtr.Zero);

                nPlayings++;
            }
        }

        private void CommandPlay(string strpath, float fSeekTime)
        {
            if (null != gomrec)
            {
                IntPtr ptr = Marshal.StringToHGlobalUni(strpath);

                unsafe
                {
                    // The seek time is passed as the address of this method's parameter, so it is
                    // valid only until `SendCommand` returns and must be read during that call.
                    gomrec.SendCommand(NamespaceManaged.CONTROLLER_COMMAND.CMD_PLAY, ptr, (IntPtr)(&fSeekTime));
                }

                nPlayings++;
            }
        }

        private void CommandPlayPause()
        {
            if (null != gomrec)
            {
                // Sends pause with no arguments; both pointer parameters are zero.
                gomrec.SendCommand(NamespaceManaged.CONTROLLER_COMMAND.CMD_PLAYPAUSE, IntPtr.Zero, IntPtr.Zero);
            }
        }
        private void CommandPlayStop()
        {
            if (null != gomrec)
            {
                // Sends playback stop with no arguments; the player state change comes back later
                // through `CBCMD_PLAYSTATECHANGED`.
                gomrec.SendCommand(NamespaceManaged.CONTROLLER_COMMAND.CMD_PLAYSTOP, IntPtr.Zero, IntPtr.Zero);
            }
        }

    }

}
