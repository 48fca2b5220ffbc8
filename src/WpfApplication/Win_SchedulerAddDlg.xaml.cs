/*
 * Adds or edits one schedule: target, address, title, time, start and optional end date (calendar
 * popups), duration, weekdays, codec and quality, file-naming rules, create-folder and the command
 * after the recording. OK hands the entry back in Result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CLILordaZa;
using NamespaceManaged;

namespace WpfApplication
{
    public partial class Win_SchedulerAddDlg : IWin_Draggable, ICalendarNotifier
    {
        /// <summary>
        /// Null unless OK passes its checks; then it is info, which when editing is the very object
        /// passed in, since ?? keeps the reference.
        /// </summary>
        public sTimerinfo Result;

        /// <summary>
        /// Either the given entry or a new one with defaults: on, the current hour and minute, 3600
        /// seconds (one hour), the current encoder and its quality, and the view model's naming
        /// rules.
        /// </summary>
        sTimerinfo info;
        CLordaZa gomrec = CLordaZa.GetInstance();
        MainWindowViewModel vm = MainWindowViewModel.GetInstance();
        /// <summary>
        /// A start date of today and an end of null ("not used") stay unless the entry stores a
        /// date.
        /// </summary>
        DateTime dtStart = DateTime.Today;
        DateTime? dtEnd = null;
        /// <summary>
        /// The naming rules as a list, taken from one newline-joined string; nRuleIndex picks one
        /// and is clamped in ShowSetting.
        /// </summary>
        List<string> list_rule;
        int nRuleIndex;
        string strChannel;    // from the programme guide, kept in strDetail for %RN
        /// <summary>
        /// Kept so that NotifyDateChanged can tell which popup reported, and so that reopening
        /// closes the earlier one.
        /// </summary>
        Win_Calendar_Popup cal_start, cal_end;

        // edit == null adds a new entry; otherwise the given entry is changed on OK
        public Win_SchedulerAddDlg(sTimerinfo edit)
        {
            InitializeComponent();

            info = edit ?? new sTimerinfo
            {
                bOn = true, nHour = DateTime.Now.Hour, nMinute = DateTime.Now.Minute, dwDuration = 3600,
                nCodecIndex = (int)gomrec.GetCurrentEncoder(), nQualityIndex = gomrec.GetEncoderQuality(gomrec.GetCurrentEncoderString()),
                strFileNamingRule = string.Join("\n", vm.arrStrFilenaming), nFileNamingIndex = vm.nFilenamingIndex
            };

            // Items are "00" to "59" for minutes and "00" to "23" for hours, so each index equals
            // its value and SelectedIndex can be set straight from nHour and nMinute.
            for (int i = 0; i < 60; i++)
            {
                if (i < 24)
                    combo_hour.Items.Add(i.ToString("00"));
                combo_minute.Items.Add(i.ToString("00"));
            }
            // nCodecIndex is an index into this list, in the order EnumEncoderCodec returns.
            foreach (string each in gomrec.EnumEncoderCodec())
                combo_codec.Items.Add(each);

            // The target combo's item order must match the eSchedulerTarget values, since the
            // index is cast both ways.
            combo_target.SelectedIndex = (int)info.nTarget;
            txtbox_url.Text = info.strTargetUrl;
            txtbox_title.Text = info.strComment;
            combo_hour.SelectedIndex = info.nHour;
            combo_minute.SelectedIndex = info.nMinute;
            // A year of 0 means no stored date: the start stays today and the end stays unused.
            if (info.nYear > 0)
                dtStart = new DateTime(info.nYear, info.nMonth, info.nDate);
            if (info.nYearEnd > 0)
                dtEnd = new DateTime(info.nYearEnd, info.nMonthEnd, info.nDateEnd);
            // Stored in seconds, shown in whole minutes: 5430 seconds shows 90, and the 30 seconds
            // are lost on OK.
            txtbox_duration.Text = (info.dwDuration / 60).ToString();
            SetWeekdays(info.bMon, info.bTue, info.bWed, info.bThu, info.bFri, info.bSat, info.bSun);
            combo_codec.SelectedIndex = info.nCodecIndex;
            chk_createfolder.IsChecked = info.bCreateFolder;
            combo_command.SelectedIndex = info.nCommand;

            // Empty entries are dropped, so "a\n\nb" gives two rules; if none remain, the default
            // sample rule from the resources is used.
            list_rule = info.strFileNamingRule.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            if (list_rule.Count == 0)
                list_rule.Add(FindResource("FilenameManager.sample.default1").ToString());
            nRuleIndex = info.nFileNamingIndex;
            ShowSetting();
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            (Owner as IWin_SchedulerAddDlgNotifier)?.IWin_SchedulerAddDlgOpened();
        }

        private void SetWeekdays(bool bMon, bool bTue, bool bWed, bool bThu, bool bFri, bool bSat, bool bSun)
        {
            chk_mon.IsChecked = bMon; chk_tue.IsChecked = bTue; chk_wed.IsChecked = bWed; chk_thu.IsChecked = bThu;
            chk_fri.IsChecked = bFri; chk_sat.IsChecked = bSat; chk_sun.IsChecked = bSun;
        }

        private void ShowSetting()
        {
            // A null end compares false and stays null; an end earlier than the start is reset to
            // not used.
            if (dtEnd < dtStart)
                dtEnd = null;
            btn_startdate.Content = dtStart.ToString("yyyy.MM.dd");
            btn_enddate.Content = (dtEnd != null) ? dtEnd.Value.ToString("yyyy.MM.dd") : FindResource("Common.not_use");

            // Keeps the index in range: with three rules, 5 becomes 2 and -1 becomes 0.
            nRuleIndex = Math.Max(0, Math.Min(nRuleIndex, list_rule.Count - 1));
            txt_filenaming.Text = list_rule[nRuleIndex];
        }

        private void Combo_Target_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // An address is needed for every target except the PC.
            txtbox_url.IsEnabled = (combo_target.SelectedIndex != (int)eSchedulerTarget.ST_PC);
        }

        private void Combo_Codec_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string strCodec = combo_codec.SelectedItem as string;
            // The stored quality is kept only while the stored codec is shown; another codec
            // starts with the encoder's current quality for it.
            int nQuality = (combo_codec.SelectedIndex == info.nCodecIndex) ? info.nQualityIndex : gomrec.GetEncoderQuality(strCodec);

            combo_quality.Items.Clear();
            // A codec with no quality array gives an empty list; each item keeps nVal in Tag,
            // which Button_OK reads back.
            foreach (sEncCodec each in gomrec.GetCodecQualityArray(strCodec) ?? new sEncCodec[0])
            {
                ComboBoxItem item = new ComboBoxItem() { Content = each.str, Tag = each.nVal };
                combo_quality.Items.Add(item);
                if (each.nVal == nQuality)
                    combo_quality.SelectedItem = item;
            }
            // With no item matching the quality, the first is chosen.
            if (combo_quality.SelectedIndex < 0)
                combo_quality.SelectedIndex = 0;
        }

        private void Button_StartDate(object sender, RoutedEventArgs e)
        {
            // The start date cannot lie before today.
            cal_start = ShowCalendar(cal_start, false, DateTime.Today, dtStart, sender as Button);
        }

        private void Button_EndDate(object sender, RoutedEventArgs e)
        {
            // The end date cannot lie before the start date or today, whichever is later.
            cal_end = ShowCalendar(cal_end, true, (dtStart > DateTime.Today) ? dtStart : DateTime.Today, dtEnd, sender as Button);
        }

        // A new popup each time, since the blackout range may not cover the previous selection.
        private Win_Calendar_Popup ShowCalendar(Win_Calendar_Popup cal, bool bUseNotUseButton, DateTime dtFirst, DateTime? dt, Button btn)
        {
            // Closes an earlier popup of the same kind so that only one is open.
            cal?.Close();
            cal = new Win_Calendar_Popup(bUseNotUseButton) { Owner = this };
            // Blacks out every day up to the day before dtFirst.
            cal.SetBlackoutDates(new Microsoft.Windows.Controls.CalendarDateRange(DateTime.MinValue, dtFirst.AddDays(-1)));
            // False for a null date and for a stored date now blacked out, so neither is
            // preselected.
            if (dt >= dtFirst)
                cal.SetDate(dt.Value);

            // PointToScreen gives device pixels; the popup goes below the button's bottom-left
            // corner in DPI-scaled units.
            Point p = PresentationSource.FromVisual(this).CompositionTarget.TransformFromDevice.Transform(btn.PointToScreen(new Point(0, btn.ActualHeight)));
            cal.Show(p.X, p.Y);
            return cal;
        }

        public void NotifyDateChanged(Window win_from, DateTime? dt)
        {
            // A null from the start popup is ignored, as the start cannot be unset; from the end
            // popup it means not used.
            if ((win_from == cal_start) && (dt != null))
                dtStart = dt.Value;
            else if (win_from == cal_end)
                dtEnd = dt;
            ShowSetting();
        }

        private void Button_Radio(object sender, RoutedEventArgs e)
        {
            Win_Scheduler_Radio win = new Win_Scheduler_Radio() { Owner = this };
            // A cancelled pick, or a channel without an address, leaves the form unchanged.
            if ((win.ShowDialog() != true) || string.IsNullOrEmpty(vm.radioInfo.info_channel.strUrl))
                return;

            MainWindowViewModel.programInfo radio = vm.radioInfo;
            // Saved into strDetail on OK.
            strChannel = radio.info_channel.strName;
            combo_target.SelectedIndex = (int)eSchedulerTarget.ST_RADIOBROADCAST;
            txtbox_url.Text = radio.info_channel.strUrl;
            txtbox_title.Text = radio.strProgramTitle;
            combo_hour.SelectedIndex = radio.timeStart.Hour;
            combo_minute.SelectedIndex = radio.timeStart.Minute;
            dtStart = radio.timeStart.Date;
            txtbox_duration.Text = radio.uDuration.ToString();
            SetWeekdays(radio.bMonday, radio.bTuesday, radio.bWednesday, radio.bThursday, radio.bFriday, radio.bSaturday, radio.bSunday);
            ShowSetting();
        }

        private void Button_FileNaming(object sender, RoutedEventArgs e)
        {
            FileNameListType type = (combo_target.SelectedIndex == (int)eSchedulerTarget.ST_RADIOBROADCAST) ? FileNameListType.FNLT_SCHEDULER_RADIKO : FileNameListType.FNLT_SCHEDULER;
            // The list and index are handed over; only the chosen index is read back here.
            Win_FilenameList win = new Win_FilenameList(type, list_rule, nRuleIndex);
            if (win.MyShowDialog(this) == true)
            {
                nRuleIndex = win.nSelected;
                ShowSetting();
            }
        }

        private void Button_OK(object sender, RoutedEventArgs e)
        {
            uint nMinutes;
            // The duration must be a positive whole number of minutes: "0", "-5" or "abc" focus
            // the box and keep the dialog open.
            if (!uint.TryParse(txtbox_duration.Text, out nMinutes) || (nMinutes == 0))
            {
                txtbox_duration.Focus();
                return;
            }
            // The address is required only where the target uses one.
            if (txtbox_url.IsEnabled && string.IsNullOrWhiteSpace(txtbox_url.Text))
            {
                txtbox_url.Focus();
                return;
            }

            info.nTarget = (eSchedulerTarget)combo_target.SelectedIndex;
            // Stored trimmed, and empty for the PC target.
            info.strTargetUrl = txtbox_url.IsEnabled ? txtbox_url.Text.Trim() : string.Empty;
            info.strComment = txtbox_title.Text;
            // The old detail stays unless a channel was picked from the guide during this dialog.
            info.strDetail = strChannel ?? info.strDetail;
            info.nHour = combo_hour.SelectedIndex;
            info.nMinute = combo_minute.SelectedIndex;
            info.nSecond = 0;
            info.nYear = dtStart.Year; info.nMonth = dtStart.Month; info.nDate = dtStart.Day;
            // No end date is stored as 0, which the constructor reads back as not used.
            info.nYearEnd = dtEnd?.Year ?? 0; info.nMonthEnd = dtEnd?.Month ?? 0; info.nDateEnd = dtEnd?.Day ?? 0;
            // Minutes back to seconds: 90 gives 5400.
            info.dwDuration = nMinutes * 60;
            info.bMon = chk_mon.IsChecked == true; info.bTue = chk_tue.IsChecked == true; info.bWed = chk_wed.IsChecked == true;
            info.bThu = chk_thu.IsChecked == true; info.bFri = chk_fri.IsChecked == true; info.bSat = chk_sat.IsChecked == true;
            info.bSun = chk_sun.IsChecked == true;
            // The entry repeats when at least one weekday is checked.
            info.bRepeat = info.bMon || info.bTue || info.bWed || info.bThu || info.bFri || info.bSat || info.bSun;
            info.nCodecIndex = combo_codec.SelectedIndex;
            // The quality value comes from the item's Tag, or 0 when none is selected.
            info.nQualityIndex = ((combo_quality.SelectedItem as ComboBoxItem)?.Tag as int?) ?? 0;
            info.strFileNamingRule = string.Join("\n", list_rule);
            info.nFileNamingIndex = nRuleIndex;
            info.bCreateFolder = chk_createfolder.IsChecked == true;
            info.nCommand = combo_command.SelectedIndex;

            Result = info;
            // Set before MyClose so that the caller of the dialog sees true.
            DialogResult = true;
            MyClose();
        }

        private void Button_Cancel(object sender, RoutedEventArgs e)
        {
            // Leaves Result null, and info keeps its old values, since fields are only written on
            // OK.
            MyClose();
        }
    }
}
