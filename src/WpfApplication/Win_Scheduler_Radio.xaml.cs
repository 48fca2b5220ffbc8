/*
 * Lets the user pick one radio program from a day grid built from sample.xml in the application's
 * base directory. DaySetting clears and rebuilds two grids: a header of channel names, and a body
 * with 24 hour rows and one time column plus one column per channel, where each program entry is
 * placed in the cell for its channel and start hour. Each entry panel carries a programInfo in its
 * Tag, and the mouse handlers highlight hover and selection and copy the clicked entry into
 * info_selected. OK writes that selection to radioInfo on the view model from
 * MainWindowViewModel.GetInstance, and picking a date in the calendar rebuilds the grid for that
 * day.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Threading;
using System.Resources;
using System.Windows.Input;


namespace WpfApplication
{
    /// <summary>
    /// win_Scheduler_Radio.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class Win_Scheduler_Radio : Window
    {
        /// <summary>
        /// Program from the entry panel most recently clicked; Button_OK hands it to the view
        /// model.
        /// </summary>
        MainWindowViewModel.programInfo info_selected;

        /// <summary>
        /// Day whose schedule is shown; its date part becomes the date of every timeStart built in
        /// DaySetting.
        /// </summary>
        DateTime timeCalendar;

        MainWindowViewModel vm;

        public Win_Scheduler_Radio()
        {
            InitializeComponent();

            vm = MainWindowViewModel.GetInstance();

            InitSetting();
        }

        private void InitSetting()
        {
            // The dialog opens on today's schedule.
            timeCalendar = DateTime.Today;
            DaySetting(timeCalendar.Year, timeCalendar.Month, timeCalendar.Day);
        }

        /// <summary>
        /// Entry panel currently highlighted orange; MouseLeave compares against it so the selected
        /// entry keeps its colour after the pointer leaves.
        /// </summary>
        Panel pan_selected;

        /// <summary>
        /// Y, M and D only feed the date label; program start times read timeCalendar, so callers
        /// set timeCalendar before calling this.
        /// </summary>
        private void DaySetting(int Y, int M, int D)
        {
            label_today.Content = string.Format("{0:0000}.{1:00}.{2:00}", Y, M, D);

            // Both grids are emptied first so that a rebuild after a date change does not stack
            // new cells on top of the old ones.
            GridTable.Children.Clear();
            GridTable.RowDefinitions.Clear();
            GridTable.ColumnDefinitions.Clear();

            GridTableHead.Children.Clear();
            GridTableHead.RowDefinitions.Clear();
            GridTableHead.ColumnDefinitions.Clear();


            System.Xml.XmlDocument xdoc = new System.Xml.XmlDocument();
            // With no resolver, loading does not fetch external DTDs or entities referenced by the
            // file.
            xdoc.XmlResolver = null;
            string path = AppDomain.CurrentDomain.BaseDirectory + "\\sample.xml";
            try
            {
                xdoc.Load(path);
            }
            catch
            {
                // Any load failure, such as a missing file or malformed XML, turns into a null
                // document and the failure message below.
                xdoc = null;
            }
            



            Label label_failcode;

            if (xdoc == null)
            {
                label_failcode = new Label();
                // The message replaces the whole table; the header stays empty because it was
                // already cleared.
                label_failcode.Content = this.FindResource("scheduler_BroadcastSchedule_fail_description");
                GridTable.Children.Clear();
                GridTable.Children.Add(label_failcode);
                return;
            }


            int cntChannelAll = 0;
            ///////////////////////
            /// 채널수 파악
            /// 
            System.Xml.XmlNodeList xnChannelList;
            // The number of Channel elements under the root ChannelList sets the column count and
            // the sizes of the header and cell arrays.
            xnChannelList = xdoc.SelectNodes("/ChannelList/Channel");
            if (xnChannelList != null)
            {
                cntChannelAll = xnChannelList.Count;
            }


            RowDefinition RD = null;
            // One Auto-height row per hour, so a row grows with the number of programs starting in
            // that hour.
            for (int ir = 0; ir < 24; ir++)
            {
                RD = new RowDefinition();
                RD.Height = GridLength.Auto;
                GridTable.RowDefinitions.Add(RD);
            }

            ColumnDefinition CD = null;
            // Column 0 is a 40-pixel time column and each channel gets 150 pixels. The same widths
            // go to the header so its columns line up; for example, 3 channels give 4 columns, 40
            // + 3 × 150 = 490 pixels wide.
            for (int ic = 0; ic < cntChannelAll + 1; ic++)
            {
                CD = new ColumnDefinition();
                CD.Width = new GridLength(ic == 0 ? 40 : 150);
                GridTable.ColumnDefinitions.Add(CD);

                CD = new ColumnDefinition();
                CD.Width = new GridLength(ic == 0 ? 40 : 150);
                GridTableHead.ColumnDefinitions.Add(CD);
            }


            // Draws a thin light-gray border in each cell to form the table lines.
            for (int j = 0; j < 25; j++)
            {
                for (int i = 0; i < ( cntChannelAll+1 ); i++)
                {
                    Border border_cell = new Border();
                    border_cell.BorderBrush = Brushes.LightGray;
                    border_cell.BorderThickness = new Thickness(0.5);

                    Grid.SetRow(border_cell, j);
                    Grid.SetColumn(border_cell, i);
                    GridTable.Children.Add(border_cell);
                }
            }

            for (int i = 0; i < 24; i++)
            {
                TextBlock tb_time = new TextBlock();
                tb_time.TextWrapping = TextWrapping.Wrap;
                tb_time.HorizontalAlignment = HorizontalAlignment.Center;
                tb_time.VerticalAlignment = VerticalAlignment.Center;
                Grid.SetRow(tb_time, i);
                Grid.SetColumn(tb_time, 0);
                GridTable.Children.Add(tb_time);

                // Hour label, e.g. hour 7 shows "7" followed by the scheduler_hourtxt resource.
                tb_time.Text = i.ToString() + this.FindResource("scheduler_hourtxt");
            }

            // Header text blocks are created now and get their text later, indexed by the count of
            // channels actually read.
            TextBlock[] tb_Channel = new TextBlock[cntChannelAll];
            for (int i = 0; i < cntChannelAll; i++)
            {
                TextBlock tb_text = tb_Channel[i] = new TextBlock();
                tb_text.TextWrapping = TextWrapping.Wrap;
                tb_text.HorizontalAlignment = HorizontalAlignment.Center;
                
                tb_text.Foreground = Brushes.White;
                tb_text.FontWeight = FontWeights.Heavy;
                tb_text.FontSize = 15;

                Grid grid_head = new Grid();
                grid_head.Children.Add(tb_text);
                grid_head.Background = Brushes.SlateGray;
                grid_head.Margin = new Thickness(3);

                Grid.SetRow(grid_head, 0);
                // Header cells are shifted one column right to leave the time column empty above
                // the hour labels.
                Grid.SetColumn(grid_head, i + 1);
                GridTableHead.Children.Add(grid_head);
            }

            // One DockPanel per channel and hour, indexed [channel, hour]; entries starting in
            // that hour are stacked in it from the top.
            DockPanel[,] pan_child = new DockPanel[cntChannelAll, 24];
            for (int iHour = 0; iHour < 24; iHour ++ )
            {
                for (int iChannel = 0; iChannel < cntChannelAll; iChannel++)
                {
                    pan_child[iChannel, iHour] = new DockPanel();
                    DockPanel pan_c = pan_child[iChannel, iHour];
                    Grid.SetRow(pan_c, iHour);
                    Grid.SetColumn(pan_c, iChannel + 1);
                    GridTable.Children.Add(pan_c);
                }
            }

            // cntch counts only channels that had both Name and Path; a channel lacking either is
            // skipped without advancing it, so later channels move one column left and the last
            // header stays blank.
            int cntch = 0;
            foreach (System.Xml.XmlNode xnode in xdoc.SelectNodes("/ChannelList/Channel"))
            {
                string channelName;
                string strpath;

                // Retrieve information from XML
                try
                {
                    // GetNamedItem returns null for a missing attribute, so reading Value throws
                    // and the catch skips the channel.
                    channelName = xnode.Attributes.GetNamedItem("Name").Value.ToString();
                    strpath = xnode.Attributes.GetNamedItem("Path").Value.ToString();
                }
                catch
                {
                    continue;
                }

                TextBlock tb_text = tb_Channel[cntch];
                tb_text.Text = channelName;
                tb_text.Tag = strpath;

                // Visits every child node of the channel; nodes without the required attributes,
                // including text or comment nodes, are skipped by the catch below.
                foreach (System.Xml.XmlNode ptNode in xnode)
                {
                    string strproname;
                    int p_startHour, p_startMin, p_duration;

                    string strTime;
                    string strDuration;

                    try
                    {
                        strproname = ptNode.Attributes.GetNamedItem("Title").Value.ToString();
                        strTime = ptNode.Attributes.GetNamedItem("StartTime").Value.ToString();
                        // StartTime is read by fixed positions: characters 0–1 are the hour and
                        // 3–4 the minute, e.g. "07:30" gives 7 and 30; the separator is not
                        // checked.
                        p_startHour = (Convert.ToInt32(strTime.Substring(0, 2)));
                        p_startMin = (Convert.ToInt32(strTime.Substring(3, 2)));

                        strDuration = ptNode.Attributes.GetNamedItem("Duration").Value;
                        p_duration = Convert.ToInt32(strDuration);
                    }
                    catch
                    {
                        continue;
                    }

                    bool b_mon = false;
                    bool b_tue = false;
                    bool b_wed = false;
                    bool b_thu = false;
                    bool b_fri = false;
                    bool b_sat = false;
                    bool b_sun = false;

                    // Loop is optional, and each day is matched as a substring, e.g. "Mon,Wed,Fri"
                    // sets Monday, Wednesday and Friday. Without Loop all days stay false.
                    if (ptNode.Attributes.GetNamedItem("Loop") != null)
                    {
                        string LoopDay = ptNode.Attributes.GetNamedItem("Loop").Value;
                        b_mon = LoopDay.Contains("Mon");
                        b_tue = LoopDay.Contains("Tue");
                        b_wed = LoopDay.Contains("Wed");
                        b_thu = LoopDay.Contains("Thu");
                        b_fri = LoopDay.Contains("Fri");
                        b_sat = LoopDay.Contains("Sat");
                        b_sun = LoopDay.Contains("Sun");
                    }

                    DockPanel pan_sub = new DockPanel();
                    pan_sub.Margin = new Thickness(3);

                    // Every entry panel shares these handlers, which find the panel through
                    // sender.
                    pan_sub.MouseEnter += pan_sub_MouseEnter;
                    pan_sub.MouseLeave += pan_sub_MouseLeave;
                    pan_sub.MouseDown += pan_sub_MouseDown;

                    TextBlock tb_time = new TextBlock();
                    DockPanel.SetDock(tb_time, Dock.Left);
                    pan_sub.Children.Add(tb_time);

                    TextBlock tb_programTitle = new TextBlock();
                    DockPanel.SetDock(tb_programTitle, Dock.Left);
                    pan_sub.Children.Add(tb_programTitle);

                    // The start hour selects the row cell, so it has to lie in 0–23 to index
                    // pan_child; this lookup sits outside the try block.
                    DockPanel pan_c = pan_child[cntch, p_startHour];
                    DockPanel.SetDock(pan_sub, Dock.Top);
                    pan_c.Children.Add(pan_sub);

                    tb_time.Foreground = Brushes.Gray;
                    tb_time.TextWrapping = TextWrapping.Wrap;
                    tb_time.Margin = new Thickness(3);

                    tb_programTitle.TextWrapping = TextWrapping.Wrap;
                    tb_programTitle.Margin = new Thickness(3);

                    // The cell shows only the minutes because the row already gives the hour; the
                    // Tag keeps the full time, e.g. "07:05".
                    tb_time.Text = string.Format("{0:00}", p_startMin);
                    tb_time.Tag = string.Format("{0:00}:{1:00}", p_startHour, p_startMin);
                    tb_programTitle.Text = strproname;

                    // The start combines the displayed calendar date with the parsed hour and
                    // minute.
                    MainWindowViewModel.programInfo program_info = new MainWindowViewModel.programInfo()
                    {
                        info_channel = new MainWindowViewModel.channelInfo()
                        {
                            strName = channelName,
                            strUrl = strpath
                        },
                        strProgramTitle = strproname,
                        timeStart = new DateTime(timeCalendar.Year, timeCalendar.Month, timeCalendar.Day, p_startHour, p_startMin, 0),
                        uDuration = (uint)p_duration,
                        bMonday = b_mon, bTuesday = b_tue, bWednesday = b_wed, bThursday = b_thu, bFriday = b_fri, bSaturday = b_sat, bSunday = b_sun
                    };

                    // The Tag carries the program to pan_sub_MouseDown.
                    pan_sub.Tag = program_info;
                }

                cntch++;
            }
        }

        void pan_sub_MouseEnter(object sender, MouseEventArgs e)
        {
            Panel pan_sub = sender as Panel;
            if(pan_sub != null)
            {
                pan_sub.Background = Brushes.YellowGreen;
            }
        }

        void pan_sub_MouseLeave(object sender, MouseEventArgs e)
        {
            Panel pan_sub = sender as Panel;
            if (pan_sub != null)
            {
                // On leave, the panel returns to orange if it is the selected one, otherwise to
                // transparent.
                pan_sub.Background = (pan_sub != pan_selected)? Brushes.Transparent: Brushes.Orange;
            }
        }

        void pan_sub_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Panel pan_sub = sender as Panel;
            if (pan_sub != null)
            {
                // Panels without a Tag still get highlighted but leave the current selection and
                // its label unchanged.
                if(pan_sub.Tag != null)
                {
                    MainWindowViewModel.programInfo tmpinfo = (MainWindowViewModel.programInfo)pan_sub.Tag;
                    info_selected = tmpinfo;

                    // Summary text such as start date-time, title and the channel name in
                    // parentheses.
                    string txt = tmpinfo.timeStart.ToString() + " " + tmpinfo.strProgramTitle + String.Format(" ({0})", tmpinfo.info_channel.strName);
                    label_selected.Content = txt;
                }

                // Clears the previous highlight before marking the new panel, so only one entry is
                // orange at a time.
                if (pan_selected != null)
                { 
                    pan_selected.Background = Brushes.Transparent;
                }
                pan_selected = pan_sub;
                pan_selected.Background = Brushes.Orange;
                
            }
        }

        private void Button_OK(object sender, RoutedEventArgs e)
        {
            // Null title and URL are replaced with empty strings before the program is handed to
            // the view model.
            if(info_selected.strProgramTitle == null)
            {
                info_selected.strProgramTitle = string.Empty;
            }
            if (info_selected.info_channel.strUrl == null)
            {
                info_selected.info_channel.strUrl = string.Empty;
            }
            vm.radioInfo = info_selected;
            // Setting DialogResult to true is what tells a ShowDialog caller that OK was chosen;
            // Cancel closes without setting it.
            this.DialogResult = true;
            this.Close();
        }

        private void Button_Cancel(object sender, RoutedEventArgs e)
        {
            this.Close();

        }

        private void Label_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // The calendar appears while the pointer is over the date label and hides again when
            // the pointer leaves it.
            calendar.Visibility = Visibility.Visible;
        }

        private void calendar_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            calendar.Visibility = Visibility.Collapsed;
        }

        private void calendar_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            if (calendar.SelectedDate != null)
            {
                // timeCalendar is updated before the rebuild because DaySetting takes program
                // dates from it.
                timeCalendar = calendar.SelectedDate.Value;
                DaySetting(timeCalendar.Year, timeCalendar.Month, timeCalendar.Day);
            }
            // The calendar is collapsed even when the selection was cleared and no rebuild
            // happened.
            calendar.Visibility = Visibility.Collapsed;
        }
    }
}
