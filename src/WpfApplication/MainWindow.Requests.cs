/*
 * MainWindow: record timer, recordings list, schedules list, task list and the end of a recording.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.VisualBasic.FileIO;
using NamespaceManaged;

namespace WpfApplication
{
    public partial class MainWindow
    {
        bool bSwitching;

        #region record timer

        public void RequestSetRecordTimer(RECTIMERTYPE type, uint nSeconds)
        {
            tmr?.Dispose();

            rectmrType = type;
            nTargetTime = (int)nSeconds;
            nTickBegin = Environment.TickCount;

            tmr = new System.Timers.Timer(1000);
            tmr.Elapsed += tmr_Elapsed;
            tmr.Start();

            win_timer?.NotifyTimerUse(true);
        }

        void tmr_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            int nLeft = GetRecordTimerSecLeft();
            win_timer?.NotifyTimerAlert((uint)nLeft);

            if (0 < nLeft)
                return;

            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                if (sender != tmr) //cancelled or set again meanwhile
                    return;

                CancelRecordTimer();

                if (MainWindowViewModel.RECSTATE.STATE_STOP == vm.rec_state)
                    return;

                switch (rectmrType)
                {
                    case RECTIMERTYPE.RECTIMERTYPE_RECPAUSE:
                        if (MainWindowViewModel.RECSTATE.STATE_REC == vm.rec_state)
                            CommandRecPause();
                        return;
                    case RECTIMERTYPE.RECTIMERTYPE_RECSTOP: stoptype = StopType.STOP_BYTIMER; break;
                    case RECTIMERTYPE.RECTIMERTYPE_PROGRAMOFF: stoptype = StopType.STOP_BYTIMER_PROGOFF; break;
                    case RECTIMERTYPE.RECTIMERTYPE_SLEEPMODE: stoptype = StopType.STOP_BYTIMER_SLEEP; break;
                    case RECTIMERTYPE.RECTIMERTYPE_PCSHUTDOWN: stoptype = StopType.STOP_BYTIMER_PCOFF; break;
                }
                CommandStop();
            }));
        }

        public int GetRecordTimerSecLeft()
        {
            return Math.Max(0, nTargetTime - (Environment.TickCount - nTickBegin) / 1000);
        }

        public uint GetRecTimerValue()
        {
            return (uint)nTargetTime;
        }

        public bool IsRecordTimerUse()
        {
            return null != tmr && tmr.Enabled;
        }

        public RECTIMERTYPE GetRecordTimerType()
        {
            return rectmrType;
        }

        public void RequestCancelRecordTimer()
        {
            CancelRecordTimer();
        }

        //stoptype stays: the end of the recording reads it
        void CancelRecordTimer()
        {
            tmr?.Dispose();
            tmr = null;
            win_timer?.NotifyTimerUse(false);
        }

        private void OnClickBtnTimer(object sender, RoutedEventArgs e)
        {
            if (null == win_timer)
            {
                win_timer = Win_Timer.GetInstance();
                win_timer.Owner = this;
                win_timer.Closed += (s, a) => { win_timer = null; };
                win_timer.Show();
            }
            win_timer.NotifyRecStateChanged(vm.rec_state);
        }

        #endregion

        #region recordings

        public void Request_Play(string strPath, float fSeekSec)
        {
            CommandPlay(strPath, fSeekSec);
        }

        public void Request_PlayPause()
        {
            CommandPlayPause();
        }

        public void Request_PlayStop()
        {
            if (eBASSPLAYERSTATE.BPSTATE_STOP != vm.playerstate)
                CommandPlayStop();
        }

        public void Request_PlaySeek(float fSec)
        {
            CommandPlaySeek(fSec);
        }

        public void Request_RecStop()
        {
            if (MainWindowViewModel.RECSTATE.STATE_STOP != vm.rec_state)
                CommandStop();
        }

        public void Request_PlaylistItemRename(Con_Recordings item)
        {
            string strPath = item.GetPath();
            if (item.GetTargetItem().IsSelected)
                Request_PlayStop(); //before the dialog: the engine closes the file meanwhile
            Win_RenameDlg dlg = new Win_RenameDlg(Path.GetFileNameWithoutExtension(strPath), 240 - vm.strSaveFolder.Length - 5);
            if (true != dlg.MyShowDialog(this) || string.IsNullOrEmpty(dlg.strNewName))
                return;

            string strNew = Path.Combine(Path.GetDirectoryName(strPath), dlg.strNewName + Path.GetExtension(strPath));
            if (File.Exists(strNew))
            {
                MessageDlg.Show(this, this.FindResource("Message.warningrename_exist").ToString(), "", MessageDlgButton.OK);
                return;
            }

            try
            {
                File.Move(strPath, strNew);
            }
            catch (IOException)
            {
                MessageDlg.Show(this, this.FindResource("Message.cannotfindfile_refresh").ToString(), "", MessageDlgButton.OK);
                RequestRefreshRecordingsList();
                return;
            }
            item.SetPath(strNew);
        }

        public void Request_PlaylistItemDelete(Con_Recordings item, bool bConfirm, bool bDeleteFile)
        {
            if (bConfirm && MessageDlgResult.Yes != MessageDlg.Show(this, this.FindResource("Message.warningdelete_recording").ToString(), "", MessageDlgButton.YesNo))
                return;

            if (item.GetTargetItem().IsSelected)
                Request_PlayStop();

            DeletingList.Add(item);
            warning_now_deleting.Visibility = Visibility.Visible;

            //after the notice is drawn
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                string strPath = item.GetPath();
                if (bDeleteFile)
                {
                    try
                    {
                        FileSystem.DeleteFile(strPath, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
                    }
                    catch (Exception)
                    {
                    }
                }

                if (!bDeleteFile || !File.Exists(strPath))
                    ListviewPlayList.Items.Remove(item.GetTargetItem());

                DeletingList.Clear();
                warning_now_deleting.Visibility = Visibility.Collapsed;
                RefreshPlaylist();
            }));
        }

        //the file is already gone
        public void Request_PlaylistItemRemove(Con_Recordings item, bool b)
        {
            if (item.GetTargetItem().IsSelected)
                Request_PlayStop();

            ListviewPlayList.Items.Remove(item.GetTargetItem());
        }

        public void Request_PlaylistItemCut(Con_Recordings item)
        {
            DataObject data = new DataObject();
            data.SetFileDropList(new System.Collections.Specialized.StringCollection { item.GetPath() });
            data.SetData("Preferred DropEffect", new MemoryStream(BitConverter.GetBytes((int)DragDropEffects.Move)));
            Clipboard.SetDataObject(data, true);
        }

        public void Request_PlaylistSetOff()
        {
            ListviewPlayList.SelectedIndex = -1;
        }

        public void RequestRefreshRecordingsList()
        {
            foreach (ListViewItem lv in ListviewPlayList.Items.Cast<ListViewItem>().ToList())
            {
                if (!File.Exists(((Con_Recordings)lv.Content).GetPath()))
                    ListviewPlayList.Items.Remove(lv);
            }
        }

        void AddToRecListView(string strPath, bool bAppend)
        {
            if (!File.Exists(strPath))
                return;

            ListViewItem item = new ListViewItem();
            item.Content = new Con_Recordings(strPath, item);
            item.Style = (Style)this.Resources["SimpleListBoxItem"];

            if (bAppend)
                ListviewPlayList.Items.Add(item);
            else
                ListviewPlayList.Items.Insert(0, item);
        }

        void RefreshPlaylist()
        {
            int nSel = ListviewPlayList.SelectedItems.Count;

            foreach (ListViewItem lv in ListviewPlayList.Items)
            {
                ((Con_Recordings)lv.Content).SetSelectedState(lv.IsSelected, 1 < nSel);
            }

            txt_count_list_sel.Text = string.Format(this.FindResource("Main.selected").ToString(), nSel);
            list_controls.Visibility = (1 < nSel) ? Visibility.Visible : Visibility.Collapsed;

            Con_Recordings sel = (ListviewPlayList.SelectedItem as ListViewItem)?.Content as Con_Recordings;
            if (null != sel)
            {
                double fTotal = sel.GetTotalTime();
                SliderPlay.Maximum = fTotal;
                LabelPlayTotalTime.Content = string.Format("{0:00}:{1:00}", (int)fTotal / 60, (int)fTotal % 60);
            }
        }

        #endregion

        #region schedules

        public void RequestSchedulerItemSwitch(int nID, bool bOn, bool b)
        {
            sTimerinfo info = vm.GetSchedulerElement(nID);
            if (bSwitching || null == info)
                return;

            bSwitching = true; //SetElement toggles btn_onoff, which calls back here
            info.bOn = bOn;
            vm.EditSchedulerElement(info);

            ListViewItem lv = FindSchedulerItem(nID);
            if (null != lv)
                ((Con_SchedulerList)lv.Content).SetElement(vm.GetSchedulerElement(nID));
            bSwitching = false;
        }

        public void RequestSchedulerItemDelete(int nID)
        {
            if (MessageDlgResult.Yes != MessageDlg.Show(this, this.FindResource("Message.warningdelete_schedule").ToString(), "", MessageDlgButton.YesNo))
                return;

            vm.RemoveSchedulerElement(nID);
            ListviewScheduleList.Items.Remove(FindSchedulerItem(nID));
        }

        public void Request_SchedulerItemDelete(Con_SchedulerList con)
        {
            RequestSchedulerItemDelete(con.GetElement().nID);
        }

        public void RequestSchedulerItemModify(int nID)
        {
            ListViewItem lv = FindSchedulerItem(nID);
            sTimerinfo info = vm.GetSchedulerElement(nID);
            if (null == lv || null == info)
                return;

            Win_SchedulerAddDlg dlg = new Win_SchedulerAddDlg(info);
            if (true != dlg.MyShowDialog(this))
                return;

            vm.EditSchedulerElement(dlg.Result);
            ((Con_SchedulerList)lv.Content).SetElement(dlg.Result);
        }

        private void OnClickBtnAddSchedule(object sender, RoutedEventArgs e)
        {
            Win_SchedulerAddDlg dlg = new Win_SchedulerAddDlg(null);
            if (true != dlg.MyShowDialog(this))
                return;

            vm.AddSchedulerElement(dlg.Result);

            Con_SchedulerList con = new Con_SchedulerList(dlg.Result);
            con.HorizontalAlignment = HorizontalAlignment.Left;

            ListViewItem item = new ListViewItem();
            item.Content = con;
            item.Style = (Style)this.Resources["SimpleListBoxItem"];

            ListviewScheduleList.Items.Add(item);
        }

        //shows each row's delete button
        private void OnClickBtnEditSchedule(object sender, RoutedEventArgs e)
        {
            bEditmode = !bEditmode;
            foreach (ListViewItem lv in ListviewScheduleList.Items)
                ((Con_SchedulerList)lv.Content).SetEditMode(bEditmode);
        }

        ListViewItem FindSchedulerItem(int nID)
        {
            foreach (ListViewItem lv in ListviewScheduleList.Items)
            {
                Con_SchedulerList con = lv.Content as Con_SchedulerList;
                if (null != con && nID == con.GetElement().nID)
                    return lv;
            }
            return null;
        }

        string GetFileNamingStringFormat(string strRule, int nIndex)
        {
            string[] arr = (strRule ?? "").Split('\n');
            if (0 <= nIndex && nIndex < arr.Length && 0 < arr[nIndex].Length)
                return arr[nIndex];

            return vm.arrStrFilenaming[vm.nFilenamingIndex];
        }

        #endregion

        #region task list

        void AddTaskList(TaskStruct st)
        {
            ListViewItem item = new ListViewItem();
            item.Tag = st;
            item.Content = st.sName + "  " + st.sDate + " " + st.sTime;

            ListviewTaskList.Items.Insert((0 == st.nID) ? 0 : ListviewTaskList.Items.Count, item); //append(top) for a recording
            UpdateTaskBadge();
        }

        void AddScheduleTask(sTimerinfo info, TaskTarget target)
        {
            TaskStruct st = new TaskStruct();
            DateTime dt = DateTime.Now;

            st.nID = info.nID;
            st.target = target;
            st.sName = info.strComment;
            st.sDate = dt.ToString("yyyy-MM-dd");
            st.sTime = dt.ToString("HH:mm:ss");

            AddTaskList(st);
        }

        //the engine records the stream itself
        void AddTaskListStreaming(sTimerinfo info)
        {
            AddScheduleTask(info, TaskTarget.TT_STREAMING);
        }

        void PushRadikoRecord(sTimerinfo info)
        {
            stack_radiko.Push(info);
            AddScheduleTask(info, TaskTarget.TT_BROADCAST);
        }

        void FinishRadikoRecord(sTimerinfo info)
        {
            if (0 < stack_radiko.Count)
                stack_radiko.Pop();
        }

        void UpdateTaskBadge()
        {
            int n = ListviewTaskList.Items.Count;

            TextBlockCurrentTasksBadge.Content = n;
            GridCurrentTasksBadge.Visibility = (0 < n) ? Visibility.Visible : Visibility.Collapsed;
            warning_notaskitem.Visibility = (0 < n) ? Visibility.Collapsed : Visibility.Visible;
        }

        void CompleteTaskList(int nID, int nCount, bool bFromScheduler = false, bool bForceAutoName = false)
        {
            bool bRec = bFromScheduler || 0 == nID; //recorded by the engine, not a stream

            foreach (ListViewItem lv in ListviewTaskList.Items)
            {
                TaskStruct st = (TaskStruct)lv.Tag;
                if (bRec ? (0 == st.nID && nCount == st.nCount) : (nID == st.nID))
                {
                    ListviewTaskList.Items.Remove(lv);
                    break;
                }
            }
            UpdateTaskBadge();

            if (!bRec)
                return;

            string strPath = gomrec.GetLastRecFilePath();
            sTimerinfo info = bFromScheduler ? vm.GetSchedulerElement(nID) : null;

            if (!File.Exists(strPath))
            {
                strPath = null;
            }
            else if (null != info)
            {
                string strFormat = GetFileNamingStringFormat(info.strFileNamingRule, info.nFileNamingIndex);
                bool bNumbering = vm.HasNumbering(ref strFormat, false);

                strPath = MoveRecFile(strPath, vm.ConversionFileFormatStringAdvance(strFormat, MainWindowViewModel.FORMATTYPE.TYPE_FULLPATH, true, info.bCreateFolder ? info.strComment : null, null, info.strComment), bNumbering);
            }
            else if (!gomrec.GetRecInfo_Ing().bUseAutoFileNaming)
            {
                if (bFromScheduler || bForceAutoName)
                {
                    string strFormat = vm.arrStrFilenaming[vm.nFilenamingIndex];
                    bool bNumbering = vm.HasNumbering(ref strFormat, false);

                    strPath = MoveRecFile(strPath, vm.ConversionFileFormatString(strFormat, MainWindowViewModel.FORMATTYPE.TYPE_FULLPATH), bNumbering);
                }
                else
                {
                    Win_SaveDlg dlg = new Win_SaveDlg();
                    if (true == dlg.MyShowDialog(this))
                    {
                        string strFormat = (0 <= dlg.nIndex) ? vm.arrStrFilenaming[dlg.nIndex] : "";
                        strPath = MoveRecFile(strPath, dlg.strTargetName, vm.HasNumbering(ref strFormat, false));
                    }
                    else
                    {
                        File.Delete(strPath);
                        strPath = null;
                    }
                }
            }

            if (null != strPath)
            {
                AddToRecListView(strPath, false);
                nRecordings++;
            }

            if (null != info)
                DoCommandWhenStop((eCommandWhenStop)info.nCommand);

            switch (stoptype)
            {
                case StopType.STOP_BYTIMER_PROGOFF: DoCommandWhenStop(eCommandWhenStop.CWS_EXITPROGRAM); break;
                case StopType.STOP_BYTIMER_SLEEP: DoCommandWhenStop(eCommandWhenStop.CWS_SLEEPPC); break;
                case StopType.STOP_BYTIMER_PCOFF: CallbackFunc_ShutDown(); break;
            }
            stoptype = StopType.STOP_ONLY;
        }

        //keeps the recorded extension; returns where the file is now
        string MoveRecFile(string strSrc, string strDst, bool bNumbering)
        {
            if (bNumbering)
                vm.nLastNumbering += 1;

            strDst = Path.ChangeExtension(strDst, Path.GetExtension(strSrc));
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(strDst));
                File.Move(strSrc, strDst);
                return strDst;
            }
            catch (Exception)
            {
                return strSrc;
            }
        }

        //after what is queued already (a schedule's stop alarm); CWS_SHUTDOWN: the engine fires CBCMD_SHUTDOWN itself
        void DoCommandWhenStop(eCommandWhenStop cmd)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                if (eCommandWhenStop.CWS_EXITPROGRAM == cmd)
                    Close();
                else if (eCommandWhenStop.CWS_SLEEPPC == cmd)
                    System.Windows.Forms.Application.SetSuspendState(System.Windows.Forms.PowerState.Suspend, false, false);
            }));
        }

        //captured stream: encode into the save folder on a worker thread
        void PostTreatment(int nID, string strSrc, string strDst, string strCodec, sMYSAMPLEFORMATEX fmt, int nCommand)
        {
            System.Threading.Tasks.Task.Run(() =>
            {
                bool bOk = File.Exists(strSrc) && gomrec.EncodeFile(strSrc, strDst, fmt);
                if (bOk)
                    File.Delete(strSrc);

                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    AddToRecListView(bOk ? strDst : MoveRecFile(strSrc, strDst, false), false); //not encoded: moved as it is
                    DoCommandWhenStop((eCommandWhenStop)nCommand);
                }));
            });
        }

        #endregion
    }
}
