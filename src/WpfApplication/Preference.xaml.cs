/*
 * Runs the single preferences window that edits settings shared with the main window, through the
 * MainWindowViewModel instance, and the recording engine reached through gomrec. On load it fills
 * the codec and quality lists, the recording target and device lists and the filename patterns
 * from the engine and view model. It then ties the volume sliders to Core Audio endpoints both
 * ways: moving a slider sets the endpoint's master volume, and volume notifications are passed
 * back to the UI thread. Device and target choices go to the view model and to the engine through
 * SetEndpoint. Selection handlers return early until the window is loaded or initialized, so
 * filling the lists does not write settings back. The window also holds language, save folder,
 * always-on-top, system-sound mute and license activation controls.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Media.Animation;
using NamespaceManaged;
using CLILordaZa;
using CoreAudioApi;
using System.Diagnostics;
using System.Threading;

namespace WpfApplication
{
    /// <summary>
    /// Win_Preference.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class Win_Preference : IWin_Draggable
    {
        /// <summary>
        /// The one live instance handed out by GetInstance. OnClosed sets it back to null, so the
        /// next GetInstance call builds a new window instead of returning a closed one, which WPF
        /// cannot show again.
        /// </summary>
        private static Win_Preference win_this = null;
        /// <summary>
        /// Shared objects taken once in the constructor from their own instance accessors. Every
        /// handler below reads or writes settings through them.
        /// </summary>
        private MainWindow win_main = null;
        private CLordaZa gomrec = null;
        private MainWindowViewModel vm = null;
        /// <summary>
        /// Stays false while InitSetting fills the combo boxes. ComboQuality_SelectionChanged
        /// checks it so that the selections made during setup are not written back to the encoder.
        /// </summary>
        private bool bInit = false; // it's initialized in the loaded event

        /// <summary>
        /// Process whose main window fn_threadCenterWindow centers over this window. While it is
        /// null that method returns at once.
        /// </summary>
        private Process _pro = null;

        /// <summary>
        /// Creates the window on first use and returns the same object on later calls until
        /// OnClosed clears win_this.
        /// </summary>
        public static Win_Preference GetInstance()
        {
            if (null == win_this)
            {
                win_this = new Win_Preference();
            }
            return win_this;
        }

        /// <summary>
        /// Private so that GetInstance is the only way to build the window. DataContext is set to
        /// the view model before InitializeComponent, so the XAML bindings resolve against it as
        /// soon as they are created.
        /// </summary>
        private Win_Preference()
        {
            this.win_main = MainWindow.GetMainWindow();
            this.gomrec = CLordaZa.GetInstance();
            this.vm = MainWindowViewModel.GetInstance();
            this.DataContext = this.vm;
            InitializeComponent();

            // Must follow InitializeComponent, because edit1 exists only after the XAML has been
            // loaded.
            System.Windows.DataObject.AddPastingHandler(edit1, OnPaste);
        }

        /// <summary>
        /// Lets a full code be pasted into the first box. Text that splits on '-' into exactly four
        /// parts, for example "ABCD-EFGH-IJKL-MNOP", is spread over edit1 to edit4. Any other count
        /// of parts leaves the boxes untouched by this handler. Non-text data is ignored.
        /// </summary>
        private void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            bool isText = e.SourceDataObject.GetDataPresent(System.Windows.DataFormats.UnicodeText, true);
            if (!isText)
            {
                return;
            }

            // Get the text that was pasted.
            string text = e.SourceDataObject.GetData(System.Windows.DataFormats.UnicodeText) as String;
            // Split keeps empty parts, so "A--B-C" also counts as four parts, with an empty second
            // part.
            string[] strtemp = text.Split('-');
            if (4 == strtemp.Length)
            {
                this.edit1.Text = strtemp[0];
                this.edit2.Text = strtemp[1];
                this.edit3.Text = strtemp[2];
                this.edit4.Text = strtemp[3];
            }
        }

        /// <summary>
        /// Order matters here. InitSetting fills the device combo boxes, and the two Link calls
        /// read their selected items, so the Link calls must come last.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            InitSetting();
            // Centers this window on the main window. For example, a main window at Left 100 and
            // 800 wide with this window 400 wide gives 100 + (800 - 400) / 2 = 300. Top is worked
            // out the same way from the heights.
            this.Left = win_main.Left + (win_main.Width - this.ActualWidth) / 2.0;
            this.Top = win_main.Top + (win_main.Height - this.ActualHeight) / 2.0;
            SetInsideMonitorArea();
            LinkRenderDeviceAndVolumeSlider();
            LinkCaptureDeviceAndVolumeSlider();
        }
        #region Init / De-init

        /// <summary>
        /// Prepares every control before bInit is set. Adding and selecting codecs raises
        /// ComboCodec_SelectionChanged, which fills the quality list. The quality handler sees
        /// bInit still false and does not write to the encoder.
        /// </summary>
        private void InitSetting()
        {
            // The brush runs top to bottom, red at the top, yellow, then blue lower down. A loud
            // peak therefore shows red at the top of the meter line.
            LinearGradientBrush lgBrush = new LinearGradientBrush();
            lgBrush.StartPoint = new Point(0.0, 0.05);
            lgBrush.EndPoint = new Point(0.0, 0.7);
            lgBrush.GradientStops.Add(new GradientStop(Colors.Red, 0.0));
            lgBrush.GradientStops.Add(new GradientStop(Colors.Yellow, 0.3));
            lgBrush.GradientStops.Add(new GradientStop(Colors.Blue, 1.0));
            Line line0 = this.CanvasVolumePeakArea.Children[0] as Line;
            line0.Stroke = lgBrush;
            // The second child is the gray cover line. CallbackFunc_VolPeak shortens it from the
            // top to show the level. It draws over the first line because later Canvas children
            // render on top.
            Line line1 = this.CanvasVolumePeakArea.Children[1] as Line;
            line1.Stroke = Brushes.Gray;

            _EndpointRefresh();

            // encoder list
            string current_encoder_str = gomrec.GetCurrentEncoderString();
            // The entry equal to the engine's current encoder string is selected. If none matches,
            // the check below falls back to the first entry.
            string[] strEncLists = gomrec.EnumEncoderCodec();
            foreach (string each in strEncLists)
            {
                ComboCodec.Items.Add(each);
                if (each == current_encoder_str)
                {
                    ComboCodec.SelectedValue = each;
                }
            }

            if (-1 == ComboCodec.SelectedIndex)
            {
                ComboCodec.SelectedIndex = 0;
            }

            this._RefreshFilenameCombo();

            // Sends the stored mute setting to the engine as 1 or 0 so the engine matches the view
            // model when the window opens.
            gomrec.SendCommand(CONTROLLER_COMMAND.CMD_SET_SYSSOUNDOFF, (IntPtr)(vm.bMuteSysSound ? 1 : 0), IntPtr.Zero);
            this.Topmost = win_main.Topmost;
            this.BtnGhostUsage.Visibility = System.Windows.Visibility.Visible;
            this.area_HideInfoArea.Visibility = System.Windows.Visibility.Collapsed;
            this.tabitem_verification.Visibility = System.Windows.Visibility.Collapsed;

            this.bInit = true;
        }

        #endregion

        /// <summary>
        /// Refills the quality list for the chosen codec. "mp3" is refused on OSVERSION_7 when
        /// vm.CheckLame reports false. In that case the selection goes back to the engine's current
        /// encoder index, which raises this handler again for that codec, and a dialog is shown
        /// with a link button.
        /// </summary>
        private void ComboCodec_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string strSelected = (sender as ComboBox).SelectedItem as string;
            if (strSelected.CompareTo("mp3") == 0 && vm.osver == eOSVER.OSVERSION_7 && !vm.CheckLame())
            {
                // The engine's current encoder value is cast to an int and used as a list index.
                ComboCodec.SelectedIndex = (int)gomrec.GetCurrentEncoder();
                // show ffmpeg link
                TextBlock txtMsgFFMpeg = new TextBlock();
                txtMsgFFMpeg.Text = (string)FindResource("Message.alert_lame__mp3_not_avaliable");
                TextBlock txtMsgFFMpeg1 = new TextBlock();
                txtMsgFFMpeg1.Text = FindResource("Message.alert_ffmpeg_link").ToString();
                txtMsgFFMpeg1.TextDecorations = TextDecorations.Underline;
                txtMsgFFMpeg1.Foreground = new SolidColorBrush(Colors.Gray);
                Button btnMsgFFMpeg1 = new Button();
                btnMsgFFMpeg1.HorizontalAlignment = HorizontalAlignment.Center;
                btnMsgFFMpeg1.Style = (Style)FindResource("ButtonStyleNone");
                btnMsgFFMpeg1.Content = txtMsgFFMpeg1;
                // The button opens the link text stored in the resources with the shell's default
                // handler.
                btnMsgFFMpeg1.Click += delegate
                {
                    string strLink = FindResource("Message.alert_lame_link").ToString();
                    System.Diagnostics.Process.Start(strLink);
                };

                StackPanel st = new StackPanel();
                st.Children.Add(txtMsgFFMpeg);
                st.Children.Add(btnMsgFFMpeg1);
                ContentControl st1 = new ContentControl();
                st1.Content = st;

                MessageDlg.Show(this, st1, MessageDlgButton.OK, null);
                e.Handled = true;

                return;
            }

            // Cleared before refilling. The clear raises ComboQuality_SelectionChanged with no
            // selected item, and that handler ignores it.
            ComboQuality.Items.Clear();
            if (strSelected != null)
            {
                // The engine's stored quality for this codec picks the matching entry. For
                // example, with a stored 192 and entries 128, 192 and 320, the 192 item is
                // selected. If nothing matches, the first entry is selected.
                int current_value = gomrec.GetEncoderQuality(strSelected);
                sEncCodec[] codec_arr = gomrec.GetCodecQualityArray(strSelected);
                if (codec_arr != null)
                {
                    bool bSelection = false;
                    foreach (sEncCodec each in codec_arr)
                    {
                        ComboBoxItem item = new ComboBoxItem();
                        item.Content = each.str;
                        // Tag holds the numeric quality value. ComboQuality_SelectionChanged reads
                        // it back through Convert.ToInt32.
                        item.Tag = each.nVal;
                        ComboQuality.Items.Add(item);

                        if (current_value == Convert.ToInt32(item.Tag.ToString()))
                        {
                            ComboQuality.SelectedItem = item;
                            bSelection = true;
                        }
                    }

                    if (false == bSelection)
                    {
                        ComboQuality.SelectedIndex = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Applies the chosen quality together with the selected codec to the engine and updates
        /// the codec text shown in the main window. It does nothing until the window is loaded and
        /// InitSetting has finished.
        /// </summary>
        private void ComboQuality_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (false == IsLoaded || false == bInit)
            {
                return;
            }

            ComboBoxItem selected_qlt = (sender as ComboBox).SelectedItem as ComboBoxItem;
            if (selected_qlt != null)
            {
                int quality_val = Convert.ToInt32(selected_qlt.Tag.ToString());
                string codec_str = ComboCodec.SelectedItem.ToString();
                gomrec.SetCurrentEncoder(codec_str, quality_val);

                // update UI of main window
                if (vm != null)
                {
                    // Shown as the codec and the quality label joined by ", ", for example "mp3,
                    // 192k" when the label reads "192k".
                    vm.str_codec_quality = codec_str + ", " + (string)selected_qlt.Content;
                }
            }
        }

        /// <summary>
        /// Handles the single endpoint list. The chosen endpoint goes to the engine, and the
        /// slider_vol slider and the endpoint's volume notifications are tied to that device.
        /// </summary>
        private void ComboEndpointLists_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (false == IsLoaded)
            {
                return;
            }

            sEndpointInfo info = GetCurrentEndpointInfo();
            if (null != info)
            {
                gomrec.SetEndpoint(info);

                MMDevice device = GetEndpointDevice(info);
                if (device != null)
                {
                    slider_vol.Value = device.AudioEndpointVolume.MasterVolumeLevelScalar;
                    device.AudioEndpointVolume.OnVolumeNotification += new AudioEndpointVolumeNotificationDelegate(AudioEndpointVolume_OnVolumeNotification);
                    slider_vol.ValueChanged += new RoutedPropertyChangedEventHandler<double>(slider_vol_ValueChanged);
                }
            }
        }

        /// <summary>
        /// Returns the endpoint info stored in the Tag of the item selected in the single endpoint
        /// list, or null if nothing is selected.
        /// </summary>
        private sEndpointInfo GetCurrentEndpointInfo()
        {
            sEndpointInfo ret = null;
            ComboBoxItem selItem = this.ComboEndpointLists.SelectedItem as ComboBoxItem;
            if (null != selItem)
            {
                ret = selItem.Tag as sEndpointInfo;
            }

            return ret;
        }

        /// <summary>
        /// Returns the selected render device's info only while the target combo has a selection
        /// whose Tag is set. Otherwise it returns null, and the render slider and notification
        /// handlers do nothing.
        /// </summary>
        private sEndpointInfo GetCurrentEndpointInfo_render()
        {
            sEndpointInfo ret = null;
            ComboBoxItem combo_selitem_target = this.combo_device_target.SelectedItem as ComboBoxItem;
            if (null != combo_selitem_target && null != combo_selitem_target.Tag)
            {
                if (null != combo_device_render)
                {
                    ComboBoxItem selItem = this.combo_device_render.SelectedItem as ComboBoxItem;
                    if (null != selItem)
                    {
                        ret = selItem.Tag as sEndpointInfo;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Does the same as the render version but for the capture list. The "don't use mic" entry
        /// has a null Tag, so selecting it also gives null here.
        /// </summary>
        private sEndpointInfo GetCurrentEndpointInfo_capture()
        {
            sEndpointInfo ret = null;
            ComboBoxItem combo_selitem_target = this.combo_device_target.SelectedItem as ComboBoxItem;
            if (null != combo_selitem_target && null != combo_selitem_target.Tag)
            {
                if (null!=combo_device_capture)
                {
                    ComboBoxItem selItem = this.combo_device_capture.SelectedItem as ComboBoxItem;
                    if (null != selItem)
                    {
                        ret = selItem.Tag as sEndpointInfo;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Turns endpoint info into a live device through a new enumerator on each call. The ID
        /// "default" stands for the system's default multimedia endpoint. A loopback flag picks the
        /// default render endpoint, and no loopback picks the default capture endpoint. Null input
        /// gives null.
        /// </summary>
        private MMDevice GetEndpointDevice(sEndpointInfo info)
        {
            if (null == info)
            {
                return null;
            }

            MMDeviceEnumerator devenum = new MMDeviceEnumerator();
            MMDevice device = null;
            if (info.sID.CompareTo("default") == 0)
            {
                device = devenum.GetDefaultAudioEndpoint(info.bLoopback ? EDataFlow.eRender : EDataFlow.eCapture, ERole.eMultimedia);
            }
            else
            {
                device = devenum.GetDevice(info.sID);
            }

            return device;
        }
        /// <summary>
        /// The volume notification arrives off the UI thread, so the slider is updated through the
        /// dispatcher. The device is looked up again from the current selection when the callback
        /// runs, instead of using the notification data.
        /// </summary>
        private void AudioEndpointVolume_OnVolumeNotification(AudioVolumeNotificationData data)
        {
            this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    sEndpointInfo info = GetCurrentEndpointInfo();
                    if (null != info)
                    {
                        MMDevice device = GetEndpointDevice(info);
                        if (device != null)
                        {
                            slider_vol.Value = device.AudioEndpointVolume.MasterVolumeLevelScalar;
                        }
                    }
                }));
        }

        /// <summary>
        /// Does the same as the handler above but for the render device and the PC sound slider.
        /// The device is read from the render combo's selection when the callback runs.
        /// </summary>
        private void AudioEndpointVolume_OnVolumeNotification_render(AudioVolumeNotificationData data)
        {
            this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    sEndpointInfo info = GetCurrentEndpointInfo_render();
                    if (null != info)
                    {
                        MMDevice device = GetEndpointDevice(info);
                        if (device != null)
                        {
                            slider_vol_pcsound.Value = device.AudioEndpointVolume.MasterVolumeLevelScalar;
                        }
                    }
                }));
        }
        /// <summary>
        /// Does the same for the capture device and the mic slider. Nothing happens while the
        /// target combo has no tagged selection or the "don't use mic" entry is chosen.
        /// </summary>
        private void AudioEndpointVolume_OnVolumeNotification_capture(AudioVolumeNotificationData data)
        {
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                sEndpointInfo info = GetCurrentEndpointInfo_capture();
                if (null != info)
                {
                    MMDevice device = GetEndpointDevice(info);
                    if (device != null)
                    {
                        slider_vol_mic.Value = device.AudioEndpointVolume.MasterVolumeLevelScalar;
                    }
                }
            }));
        }

        /// <summary>
        /// Writes the slider position to the selected endpoint's master volume as a float. The
        /// value is passed as the scalar level, which the API takes in the range 0 to 1.
        /// </summary>
        private void slider_vol_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            sEndpointInfo info = GetCurrentEndpointInfo();
            if (null != info)
            {
                MMDevice device = GetEndpointDevice(info);
                if (device != null)
                {
                    device.AudioEndpointVolume.MasterVolumeLevelScalar = (float)this.slider_vol.Value;
                }
            }
        }
        private void slider_vol_ValueChanged_render(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            sEndpointInfo info = GetCurrentEndpointInfo_render();
            if (null != info)
            {
                MMDevice device = GetEndpointDevice(info);
                if (device != null)
                {
                    device.AudioEndpointVolume.MasterVolumeLevelScalar = (float)this.slider_vol_pcsound.Value;
                }
            }
        }
        private void slider_vol_ValueChanged_capture(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            sEndpointInfo info = GetCurrentEndpointInfo_capture();
            if (null != info)
            {
                MMDevice device = GetEndpointDevice(info);
                if (device != null)
                {
                    device.AudioEndpointVolume.MasterVolumeLevelScalar = (float)this.slider_vol_mic.Value;
                }
            }
        }

        /// <summary>
        /// Rebuilds every endpoint list.
        /// </summary>
        private void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            _EndpointRefresh();
        }

        /// <summary>
        /// Rebuilds the single endpoint list, then the target, render and capture selections.
        /// Target comes before render and capture because their selection handlers read the target
        /// combo to decide whether to call SetEndpoint.
        /// </summary>
        private void _EndpointRefresh()
        {
            #region for old version
            ComboEndpointLists.Items.Clear();
            sEndpointInfo[] eplist = this.gomrec.GetAudioEndpointLists();
            sEndpointInfo info = this.gomrec.GetEndpointInfo();
            // When the engine reports no current endpoint, the list is left empty and no entries
            // are added.
            if (null != info)
            {
                string sid = info.sID;
                bool loopback = info.bLoopback;
                foreach (sEndpointInfo epi in eplist)
                {
                    ComboBoxItem item = new ComboBoxItem();
                    item.Content = epi.sName;
                    item.Tag = epi;
                    ComboEndpointLists.Items.Add(item);
                    // An entry is selected only when both its ID and its loopback flag equal those
                    // of the engine's current endpoint.
                    if (epi.sID == sid && epi.bLoopback == loopback)
                    {
                        if (ComboEndpointLists.SelectedValue != item)
                        {
                            ComboEndpointLists.SelectedValue = item;
                        }
                    }
                }
            }
            #endregion

            this._EndpointRefresh_target();
            this._EndpointRefresh_render();
            this._EndpointRefresh_capture();
        }

        /// <summary>
        /// Selects the recording target. Before the window is loaded it only reflects
        /// vm.enumRecTarget. After load it checks that a device exists for the stored target. If
        /// none exists it falls back to PC sound, then to mic, and writes the fallback back to the
        /// view model. If neither exists, the selection is cleared here and in the main window.
        /// </summary>
        private void _EndpointRefresh_target()
        {
            if (false == IsLoaded)
            {
                switch (vm.enumRecTarget)
                {
                    // Any target other than PC sound or mic leaves the selection unchanged.
                    default: return;
                    case REC_TARGET.RT_PCSOUND:
                        combo_device_target.SelectedItem = comboitem_pcsound;
                        break;
                    case REC_TARGET.RT_MIC:
                        combo_device_target.SelectedItem = comboitem_mic;
                        break;
                }
                return;
            }

            bool bExistPC = vm.FindDevice(REC_TARGET.RT_PCSOUND);
            bool bExistMic = vm.FindDevice(REC_TARGET.RT_MIC);

            bool bAutoSelect = false;
            // A stored target other than the two listed cases leaves bAutoSelect false and the
            // selection unchanged.
            switch (vm.enumRecTarget)
            {
                case REC_TARGET.RT_PCSOUND:
                    if (bExistPC)
                    {
                        combo_device_target.SelectedItem = comboitem_pcsound;
                    }
                    else
                    {
                        bAutoSelect = true;
                    }
                    break;
                case REC_TARGET.RT_MIC:
                    if (bExistMic)
                    {
                        combo_device_target.SelectedItem = comboitem_mic;
                    }
                    else
                    {
                        bAutoSelect = true;
                    }
                    break;
            }

            if (bAutoSelect)
            {
                if (bExistPC)
                {
                    combo_device_target.SelectedItem = comboitem_pcsound;
                    vm.enumRecTarget = REC_TARGET.RT_PCSOUND;
                }
                else if (bExistMic)
                {
                    combo_device_target.SelectedItem = comboitem_mic;
                    vm.enumRecTarget = REC_TARGET.RT_MIC;
                }
                else
                {
                    combo_device_target.SelectedIndex = -1;
                    if (null != win_main.combo_device_target)
                    {
                        win_main.combo_device_target.SelectedIndex = -1;
                    }
                }
            }
        }

        /// <summary>
        /// Lists active render endpoints. Each item carries an sEndpointInfo with the loopback flag
        /// set, which GetEndpointDevice maps back to a render device. The device stored in
        /// vm.strTargetPCSound is selected first. If it is not present, the system default render
        /// device is selected.
        /// </summary>
        private void _EndpointRefresh_render()
        {
            combo_device_render.Items.Clear();

            MMDeviceEnumerator mmde = new MMDeviceEnumerator();
            if (null == mmde)
                return;

            int default_idx = -1;
            string default_sid = string.Empty;
            MMDevice mmd = null;

            MMDeviceCollection col0 = mmde.EnumerateAudioEndPoints(EDataFlow.eRender, EDeviceState.DEVICE_STATE_ACTIVE);
            if (null != col0)
            {
                // The default endpoint is only queried when at least one active render device
                // exists. With none, default_sid stays empty and no item matches it.
                if (col0.Count > 0)
				{
					default_sid = mmde.GetDefaultAudioEndpoint(EDataFlow.eRender, ERole.eMultimedia).ID;
				}

                // The list was cleared and nothing else is added, so the loop index i equals the
                // item's index in the combo. That is what lets default_idx be used as
                // SelectedIndex.
                for (int i = 0; i < col0.Count; i++)
                {
                    mmd = col0[i];

                    ComboBoxItem item = new ComboBoxItem();
                    item.Content = mmd.FriendlyName;
                    item.ToolTip = gomrec.GetDeviceString(mmd.ID, 0);

                    if (default_sid.CompareTo(mmd.ID) == 0)
					{
						default_idx = i;
					}

                    sEndpointInfo info = new sEndpointInfo(mmd.ID, mmd.FriendlyName, true);
                    item.Tag = info;

                    combo_device_render.Items.Add(item);
                    // A match with the stored ID wins. The default index is only used below when
                    // no stored ID matched.
                    if (vm.strTargetPCSound.CompareTo(mmd.ID) == 0)
                    {
                        combo_device_render.SelectedItem = item;
                    }
                }

                if (col0.Count > 0 && combo_device_render.SelectedIndex == -1)
                {
                    if (default_idx != -1)
                    {
                        combo_device_render.SelectedIndex = default_idx;
                    }
                }

                // The combo's tooltip copies the engine's description of the selected device.
                ComboBoxItem render_selecteditem = combo_device_render.SelectedItem as ComboBoxItem;
                if (null != render_selecteditem &&
                    null != render_selecteditem.ToolTip)
                {
                    combo_device_render.ToolTip = render_selecteditem.ToolTip;
                }
            }
        }

        /// <summary>
        /// Lists active capture endpoints without the loopback flag. When vm.FindMic reports no
        /// mic, a "don't use mic" entry with a null Tag goes first. Selection order is the stored
        /// vm.strTargetMic, then that entry, then the system default capture device.
        /// </summary>
        private void _EndpointRefresh_capture()
        {
            combo_device_capture.Items.Clear();

            MMDeviceEnumerator mmde = new MMDeviceEnumerator();
            if (null == mmde)
                return;

            ComboBoxItem dontusemic_item = null;
            bool capture = vm.FindMic();
            if (false == capture)
            {
                dontusemic_item = new ComboBoxItem();
                dontusemic_item.Content = FindResource("Preference.device.notusemic").ToString();
                dontusemic_item.Tag = null; // (null == dontusemic_item.Tag) means "don't use the 'mic'"
                combo_device_capture.Items.Add(dontusemic_item);
            }

            int default_idx = -1;
            string default_sid = string.Empty;
            MMDevice mmd = null;

            MMDeviceCollection col0 = mmde.EnumerateAudioEndPoints(EDataFlow.eCapture, EDeviceState.DEVICE_STATE_ACTIVE);
            if (null != col0)
            {
                if (col0.Count > 0)
				{
					default_sid = mmde.GetDefaultAudioEndpoint(EDataFlow.eCapture, ERole.eMultimedia).ID;
				}

                for (int i = 0; i < col0.Count; i++)
                {
                    mmd = col0[i];

                    ComboBoxItem item = new ComboBoxItem();
                    item.Content = mmd.FriendlyName;
                    item.ToolTip = gomrec.GetDeviceString(mmd.ID, 0);

                    // The false loopback flag makes GetEndpointDevice resolve this entry as a
                    // capture device.
                    sEndpointInfo info = new sEndpointInfo(mmd.ID, mmd.FriendlyName, false);
                    item.Tag = info;

                    this.combo_device_capture.Items.Add(item);
                    if (vm.strTargetMic.CompareTo(mmd.ID) == 0)
                    {
                        combo_device_capture.SelectedItem = item;
                    }

                    // default_idx counts only the device loop. It is used just when no placeholder
                    // was added, so the index still matches the combo position.
                    if (default_sid.CompareTo(mmd.ID) == 0)
					{
						default_idx = i;
					}
                }

                // When nothing matched the stored mic, the placeholder is preferred over the
                // system default. The default is chosen only when no placeholder exists.
                if (combo_device_capture.SelectedIndex == -1)
                {
                    if (dontusemic_item != null)
                    {
                        combo_device_capture.SelectedItem = dontusemic_item;
                    }
                    else if (default_idx != -1)
                    {
                        combo_device_capture.SelectedIndex = default_idx;
                    }
                }

                ComboBoxItem capture_selecteditem = combo_device_capture.SelectedItem as ComboBoxItem;
                if (null != capture_selecteditem &&
                    null != capture_selecteditem.ToolTip)
                {
                    combo_device_capture.ToolTip = capture_selecteditem.ToolTip;
                }
            }
        }

        /// <summary>
        /// Draws the level meter from a peak value f, where 0 is silent and 1 is full scale. The
        /// gray line covers the gradient line from the top down to height - height * f. For
        /// example, with height 100 and f = 0.3 the gray line runs from 0 to 70, so the bottom 30
        /// of the gradient stays visible.
        /// </summary>
        public void CallbackFunc_VolPeak(float f)
        {
            this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    // read here: the engine calls this from its own thread
                    double width = CanvasVolumePeakArea.ActualWidth;
                    double height = CanvasVolumePeakArea.ActualHeight;
                    // Before layout the canvas has no size, so nothing is drawn yet.
                    if (0.0 == width || 0.0 == height)
                    {
                        return;
                    }

                    // The full-height gradient line is repositioned on each call, so it follows
                    // any change in the canvas size.
                    Line line0 = this.CanvasVolumePeakArea.Children[0] as Line;
                    line0.X1 = width / 2.0;
                    line0.X2 = width / 2.0;
                    line0.Y1 = 0.0;
                    line0.Y2 = height;

                    double newheight = height * f;

                    Line line1 = this.CanvasVolumePeakArea.Children[1] as Line;
                    line1.X1 = width / 2.0;
                    line1.X2 = width / 2.0;
                    line1.Y1 = 0.0;
                    line1.Y2 = height - newheight;
                }));
        }
        private void TextboxAutoFileFormat_TextChanged(object sender, TextChangedEventArgs e)
        {

        }
        private void Button_ResetAutoFileFormat(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Clears the instance so GetInstance builds a fresh window next time, then hands focus
        /// back to the main window.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            win_this = null;
            base.OnClosed(e);

            // activate to main
            win_main.Focus();
        }

        /// <summary>
        /// Applies the bound always-on-top value to both windows, so the preference window is not
        /// left behind the main window.
        /// </summary>
        private void CheckBox_AlwaysOnTop(object sender, RoutedEventArgs e)
        {
            win_main.Topmost = vm.bAlwaysOnTop;
            this.Topmost = vm.bAlwaysOnTop;
        }

        /// <summary>
        /// Sends the bound mute value to the engine as 1 or 0, the same command InitSetting sends
        /// at load.
        /// </summary>
        private void CheckBox_MuteSysSound(object sender, RoutedEventArgs e)
        {
            gomrec.SendCommand(CONTROLLER_COMMAND.CMD_SET_SYSSOUNDOFF, (IntPtr)(vm.bMuteSysSound ? 1 : 0), IntPtr.Zero);
        }

        /// <summary>
        /// Lets the user choose a save folder, starting at the current one. The numbering is reset
        /// only when a different folder is chosen. A cancelled dialog or the same path changes
        /// nothing.
        /// </summary>
        private void Button_EditSaveFolder(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
            dlg.SelectedPath = this.vm.strSaveFolder;
            dlg.Description = FindResource("Preference.basic.savefolder_description").ToString();
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (vm.strSaveFolder != dlg.SelectedPath)
                {
                    vm.strSaveFolder = dlg.SelectedPath;
                    vm.ResetLastNumbering();
                }
            }
        }

        /// <summary>
        /// Closes the window through MyClose.
        /// </summary>
        private void CommandBinding_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            this.MyClose();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
        }

        /// <summary>
        /// Applies the language code stored in the selected item's Tag through the App object, then
        /// calls UpdateUI on the main window. UpdateUI is called even when no tagged item is
        /// selected.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cbox = sender as ComboBox;
            if (null != cbox)
            {
                ComboBoxItem selItem = cbox.SelectedItem as ComboBoxItem;
                if (null != selItem && null != selItem.Tag)
                {
                    string lang_code = selItem.Tag.ToString();
                    App app = Application.Current as App;
                    app.SetLang(lang_code);
                }
            }

            if (null != win_main)
            {
                win_main.UpdateUI();
            }
        }

        /// <summary>
        /// Starts the system volume mixer (SndVol.exe) in a normal window.
        /// </summary>
        private void Click_OpenVolumeMixer(object sender, RoutedEventArgs e)
        {
            ProcessStartInfo info = new ProcessStartInfo();
            info.WindowStyle = ProcessWindowStyle.Normal;
            info.FileName = "SndVol.exe";

            using Process pro = new Process();
            pro.StartInfo = info;
            pro.Start();
        }

        /// <summary>
        /// Waits, checking every 10 ms, until _pro has a main window handle. The waiting loop
        /// blocks the thread it runs on. It then centers that window on this one through the
        /// dispatcher. For example, this window at 100,50 sized 400x300 has its center at 300,200,
        /// so a 600x400 window is placed at 0,0. Any exception ends the method silently.
        /// </summary>
        private void fn_threadCenterWindow()
        {
            if (null != _pro)
            {
                try
                {
                    while (_pro.MainWindowHandle == IntPtr.Zero)
                    {
                        System.Threading.Thread.Sleep(10);
                    }

                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                    {
                        Point pt = new Point(this.Left + this.ActualWidth / 2, this.Top + this.ActualHeight / 2);

                        SafeNativeMethods.Rect myrect = new SafeNativeMethods.Rect();
                        SafeNativeMethods.GetWindowRect(_pro.MainWindowHandle, ref myrect);
                        // get size
                        int cx = myrect.Right - myrect.Left;
                        int cy = myrect.Bottom - myrect.Top;

                        int x = (int)(pt.X - (cx / 2));
                        int y = (int)(pt.Y - (cy / 2));

                        SafeNativeMethods.SetWindowPos(_pro.MainWindowHandle, IntPtr.Zero, x, y, 0, 0, 0x0001);
                    }));
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Refills the filename pattern list from the view model. The default -2 means "use
        /// vm.nFilenamingIndex". -1 is not used as that marker because it is a valid SelectedIndex
        /// meaning no selection.
        /// </summary>
        private void _RefreshFilenameCombo(int index = -2)
        {
            this.combo_samplename.Items.Clear();
            foreach (string str in vm.arrStrFilenaming)
            {
                ComboBoxItem it = new ComboBoxItem();
                // Each pattern is shown in its TYPE_ORIGINAL form as converted by the view model.
                it.Content = vm.ConversionFileFormatString(str, MainWindowViewModel.FORMATTYPE.TYPE_ORIGINAL);
                combo_samplename.Items.Add(it);
            }

            combo_samplename.SelectedIndex = (index != -2) ? index : vm.nFilenamingIndex;
        }

        /// <summary>
        /// Applies a recording target choice ("render" or "capture" in the item's Tag). It updates
        /// the view model and the main window's target combo, then sends the matching device to the
        /// engine through SetEndpoint.
        /// </summary>
        private void combo_device_target_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (false == IsLoaded)
            {
                return;
            }

            ComboBoxItem combo_seltarget = this.combo_device_target.SelectedItem as ComboBoxItem;
            if (null != combo_seltarget)
            {
                ComboBoxItem combo_selitem_device = null;
                switch (combo_seltarget.Tag.ToString())
                {
                    case "render":
                        if (null != combo_device_render)
                        {
                            vm.enumRecTarget = REC_TARGET.RT_PCSOUND;
                            if (null != win_main.combo_device_target)
                            {
                                win_main.combo_device_target.SelectedItem = win_main.comboitem_pcsound;
                            }

                            combo_selitem_device = this.combo_device_render.SelectedItem as ComboBoxItem;
                        }
                        break;
                    // If the selected capture item is the "don't use mic" placeholder (null Tag),
                    // the target goes back to PC sound. That raises this handler again for
                    // "render". The placeholder itself is never sent to the engine because its Tag
                    // is not an sEndpointInfo.
                    case "capture":
                        if (null != combo_device_capture)
                        {
                            vm.enumRecTarget = REC_TARGET.RT_MIC;
                            if (REC_TARGET.RT_MIC == vm.enumRecTarget)
                            {
                                combo_selitem_device = this.combo_device_capture.SelectedItem as ComboBoxItem;
                                if (null != combo_selitem_device)
                                {
                                    if (null != combo_selitem_device.Tag)
                                    {
                                        if (null!=win_main.combo_device_target)
                                        {
                                            win_main.combo_device_target.SelectedItem = win_main.comboitem_mic;
                                        }
                                    }
                                    else
                                    {
                                        this.combo_device_target.SelectedItem = this.comboitem_pcsound;
                                    }
                                }
                            }
                            else
                            {
                                this.combo_device_target.SelectedItem = this.comboitem_pcsound;
                            }
                        }
                        break;
                }

                // Only a selected device item with real endpoint info reaches the engine. An empty
                // device list leaves the engine's endpoint unchanged.
                if (null != combo_selitem_device)
                {
                    sEndpointInfo info = combo_selitem_device.Tag as sEndpointInfo;
                    if (null != info)
                    {
                        gomrec.SetEndpoint(info);
                    }
                }
            }
        }

        /// <summary>
        /// Ties the PC sound slider to the selected render device. The slider is enabled, set to
        /// the device volume and subscribed both ways. A device that cannot be resolved disables
        /// the slider and sets it to 0. With no selection or no endpoint info, the slider is left
        /// as it is.
        /// </summary>
        private void LinkRenderDeviceAndVolumeSlider()
        {
            sEndpointInfo info = null;
            ComboBoxItem combo_sel_speaker = this.combo_device_render.SelectedItem as ComboBoxItem;
            if (null != combo_sel_speaker)
            {
                info = combo_sel_speaker.Tag as sEndpointInfo;
                if (null != info)
                {
                    MMDevice device = GetEndpointDevice(info);
                    if (device != null)
                    {
                        slider_vol_pcsound.IsEnabled = true;
                        slider_vol_pcsound.Value = device.AudioEndpointVolume.MasterVolumeLevelScalar;
                        device.AudioEndpointVolume.OnVolumeNotification += new AudioEndpointVolumeNotificationDelegate(AudioEndpointVolume_OnVolumeNotification_render);
                        // Removing the handler before adding it keeps exactly one slider handler
                        // attached, however many times this method runs.
                        slider_vol_pcsound.ValueChanged -= slider_vol_ValueChanged_render;
                        slider_vol_pcsound.ValueChanged += new RoutedPropertyChangedEventHandler<double>(slider_vol_ValueChanged_render);
                    }
                    else
                    {
                        slider_vol_pcsound.IsEnabled = false;
                        slider_vol_pcsound.Value = 0.0;
                    }
                }
            }
        }
        /// <summary>
        /// Does the same for the mic slider and the selected capture device. The "don't use mic"
        /// placeholder has no endpoint info, so it leaves the slider unchanged.
        /// </summary>
        private void LinkCaptureDeviceAndVolumeSlider()
        {
            sEndpointInfo info = null;
            ComboBoxItem combo_sel_mic = this.combo_device_capture.SelectedItem as ComboBoxItem;
            if (null != combo_sel_mic)
            {
                info = combo_sel_mic.Tag as sEndpointInfo;
                if (null != info)
                {
                    MMDevice device = GetEndpointDevice(info);
                    if (device != null)
                    {
                        slider_vol_mic.IsEnabled = true;
                        slider_vol_mic.Value = device.AudioEndpointVolume.MasterVolumeLevelScalar;
                        device.AudioEndpointVolume.OnVolumeNotification += new AudioEndpointVolumeNotificationDelegate(AudioEndpointVolume_OnVolumeNotification_capture);
                        slider_vol_mic.ValueChanged -= slider_vol_ValueChanged_capture;
                        slider_vol_mic.ValueChanged += new RoutedPropertyChangedEventHandler<double>(slider_vol_ValueChanged_capture);
                    }
                    else
                    {
                        slider_vol_mic.IsEnabled = false;
                        slider_vol_mic.Value = 0.0;
                    }
                }
            }
        }

        /// <summary>
        /// Stores the chosen render device in the view model whatever the target is, so the choice
        /// is kept. The device is sent to the engine and its tooltip updated only while the target
        /// is "render". The slider link is renewed in both cases.
        /// </summary>
        private void combo_device_render_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (false == IsLoaded)
            {
                return;
            }

            if(null==combo_device_target || null==combo_device_render)
            {
                return;
            }

            sEndpointInfo info = null;
            ComboBoxItem combo_seldev_render = this.combo_device_render.SelectedItem as ComboBoxItem;
            if (null != combo_seldev_render)
            {
                info = combo_seldev_render.Tag as sEndpointInfo;
                if (null != info)
                {
                    vm.strTargetPCSound = info.sID;

                    // this event is called even when target and capture are changed
                    ComboBoxItem combo_seltarget = this.combo_device_target.SelectedItem as ComboBoxItem;
                    if (null != combo_seltarget &&
                        combo_seltarget.Tag.ToString().CompareTo("render") == 0)
                    {
                        gomrec.SetEndpoint(info);

                        string description = gomrec.GetDeviceString(info.sID, 0);
                        if (false==String.IsNullOrEmpty(description))
                        {
                            this.combo_device_render.ToolTip = description;
                        }
                    }

                    LinkRenderDeviceAndVolumeSlider();
                }
            }
        }

        /// <summary>
        /// Does the same for capture devices with the "capture" target. Choosing the "don't use
        /// mic" placeholder switches the target back to PC sound and clears the stored mic ID.
        /// </summary>
        private void combo_device_capture_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (false == IsLoaded)
            {
                return;
            }

            if (null == combo_device_target || null == combo_device_capture)
            {
                return;
            }

            sEndpointInfo info = null;
            ComboBoxItem combo_seldev_capture = this.combo_device_capture.SelectedItem as ComboBoxItem;
            if (null != combo_seldev_capture)
            {
                info = combo_seldev_capture.Tag as sEndpointInfo;
                if (null != info)
                {
                    vm.strTargetMic = info.sID;

                    // this event is called even when target and render are changed
                    ComboBoxItem combo_seltarget = this.combo_device_target.SelectedItem as ComboBoxItem;
                    if (null != combo_seltarget &&
                        combo_seltarget.Tag.ToString().CompareTo("capture") == 0)
                    {
                        gomrec.SetEndpoint(info);

                        string description = gomrec.GetDeviceString(info.sID, 0);
                        if (false == String.IsNullOrEmpty(description))
                        {
                            this.combo_device_capture.ToolTip = description;
                        }
                    }

                    LinkCaptureDeviceAndVolumeSlider();
                }
                else
                {
                    this.combo_device_target.SelectedItem = this.comboitem_pcsound;
                    vm.strTargetMic = null;
                }
            }
        }

        /// <summary>
        /// Stores the chosen pattern index once the window is loaded. The selection made while the
        /// list is filled is not stored.
        /// </summary>
        private void combo_samplename_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (false == this.IsLoaded)
            {
                return;
            }

            vm.nFilenamingIndex = this.combo_samplename.SelectedIndex;
        }

        /// <summary>
        /// Opens the filename list editor as a modal dialog. On a true result the list is rebuilt
        /// and the editor's nSelected index is selected.
        /// </summary>
        private void Button_Filename(object sender, RoutedEventArgs e)
        {
            Win_FilenameList win = new Win_FilenameList(FileNameListType.FNLT_MAIN);
            win.Owner = this;
            var result = win.MyShowDialog();
            if (true == result)
            {
                #region old version
                _RefreshFilenameCombo(win.nSelected);
                #endregion
            }
        }

        /// <summary>
        /// Spins the refresh button to the next whole turn in 0.3 s, then rebuilds the target and
        /// render selections. Target goes first so the render handler reads the current target. To
        /// is 360 * (1 + (int)(Angle / 360)). For example, Angle 0 gives 360, and Angle 360 or 450
        /// gives 720.
        /// </summary>
        private void Button_PCSoundRefresh(object sender, RoutedEventArgs e)
        {
            RotateTransform rt = this.btn_refresh_pcsound.RenderTransform as RotateTransform;
            DoubleAnimation animation = new DoubleAnimation();
            animation.To = 360.0 * (1 + (int)(rt.Angle / 360.0));
            animation.Duration = new Duration(TimeSpan.FromSeconds(0.300));
            Storyboard sb = new Storyboard();
            // "(0).(1)" resolves to the button's RenderTransform and then its Angle, so the
            // animation drives the RotateTransform read above.
            PropertyPath pt = new PropertyPath("(0).(1)", Button.RenderTransformProperty, RotateTransform.AngleProperty);
            Storyboard.SetTargetProperty(sb, pt);
            sb.Children.Add(animation);
            sb.Begin(this.btn_refresh_pcsound);

            this._EndpointRefresh_target();
            this._EndpointRefresh_render();
        }

        /// <summary>
        /// Does the same as the PC sound refresh, but rebuilds the target and capture selections.
        /// </summary>
        private void Button_MicRefresh(object sender, RoutedEventArgs e)
        {
            RotateTransform rt = this.btn_refresh_mic.RenderTransform as RotateTransform;
            DoubleAnimation animation = new DoubleAnimation();
            animation.To = 360.0 * (1 + (int)(rt.Angle / 360.0));
            animation.Duration = new Duration(TimeSpan.FromSeconds(0.300));
            Storyboard sb = new Storyboard();
            PropertyPath pt = new PropertyPath("(0).(1)", Button.RenderTransformProperty, RotateTransform.AngleProperty);
            Storyboard.SetTargetProperty(sb, pt);
            sb.Children.Add(animation);
            sb.Begin(this.btn_refresh_mic);

            this._EndpointRefresh_target();
            this._EndpointRefresh_capture();
        }

        /// <summary>
        /// Shows the update dialog owned by this window when the instance exists.
        /// </summary>
        private void Button_Click_CheckVersion(object sender, RoutedEventArgs e)
        {
            Win_Update win = Win_Update.GetInstance();
            if (null != win)
            {
                win.MyShowDialog(this);
            }
        }

        /// <summary>
        /// Opens the homepage address stored in the resources with the shell's default handler.
        /// </summary>
        private void Button_Click_Homepage(object sender, RoutedEventArgs e)
        {
            string homepageUrl = FindResource("Preference.program.homepage_url").ToString();
            System.Diagnostics.Process.Start(homepageUrl);
        }

        /// <summary>
        /// MyShowDialog blocks until the dialog closes, so the collection below runs only after it
        /// is gone.
        /// </summary>
        private void OpenGhostUsageDlg()
        {
            Win_GhostUsageDlg win = new Win_GhostUsageDlg();
            win.Owner = this;
            win.MyShowDialog();

            // important: this is displaying an image around the corner of window.
            System.GC.Collect();
        }

        private void Button_GhostUsage(object sender, RoutedEventArgs e)
        {
            OpenGhostUsageDlg();
            e.Handled = true;
        }

        /// <summary>
        /// Holds the typed code as edit1 to edit4 joined by dashes. It is rebuilt on each text
        /// change and read by Btn_Certifiacation.
        /// </summary>
        string strCode = "";
        /// <summary>
        /// Moves focus to the next control when a box reaches its MaxLength, rebuilds strCode and
        /// enables the activation button only at 19 characters. For example, four 4-character parts
        /// plus three dashes give 4*4 + 3 = 19.
        /// </summary>
        private void edit_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tbox = sender as TextBox;
            if (null != tbox)
            {
                if (tbox.Text.Length == tbox.MaxLength)
                {
                    TraversalRequest tr = new TraversalRequest(FocusNavigationDirection.Next);
                    UIElement ue = Keyboard.FocusedElement as UIElement;
                    if (ue != null)
                    {
                        ue.MoveFocus(tr);
                    }
                }

                strCode = edit1.Text + "-" + edit2.Text + "-" + edit3.Text + "-" + edit4.Text;

            }

            btn_certification.IsEnabled = strCode.Length==19;
        }

        /// <summary>
        /// Shows the info area for a trial, one-year or permanent license and hides the other two.
        /// The failure, expired and unknown states listed leave visibility unchanged. Any other
        /// value hides all three areas. The description texts are filled only when the view model
        /// holds serial data.
        /// </summary>
        private void SetAppTypeUI(MainWindowViewModel.AppType2 at)
        {
            switch (at)
            {
                case MainWindowViewModel.AppType2.AT_TRIAL:
                    this.area_trial.Visibility = System.Windows.Visibility.Visible;
                    this.area_1year.Visibility = System.Windows.Visibility.Collapsed;
                    this.area_permanent.Visibility = System.Windows.Visibility.Collapsed;
                    break;
                case MainWindowViewModel.AppType2.AT_1YEAR:
                    this.area_trial.Visibility =  System.Windows.Visibility.Collapsed;
                    this.area_1year.Visibility = System.Windows.Visibility.Visible;
                    this.area_permanent.Visibility = System.Windows.Visibility.Collapsed;
                    break;
                case MainWindowViewModel.AppType2.AT_PERMANENT:
                    this.area_trial.Visibility = System.Windows.Visibility.Collapsed;
                    this.area_1year.Visibility = System.Windows.Visibility.Collapsed;
                    this.area_permanent.Visibility = System.Windows.Visibility.Visible;
                    break;
                case MainWindowViewModel.AppType2.AT_NOTREGISTERED:
                case MainWindowViewModel.AppType2.AT_FAIL_ACTIVATION:
                case MainWindowViewModel.AppType2.AT_FAIL_SERIALNUMBER:
                case MainWindowViewModel.AppType2.AT_UNKNOWN_USERDATA_EXPIRED:
                case MainWindowViewModel.AppType2.AT_UNKNOWN_USERDATA_SUCCESS:
                case MainWindowViewModel.AppType2.AT_ERR_ETC:
                case MainWindowViewModel.AppType2.AT_TRIAL_EXPIRED:
                case MainWindowViewModel.AppType2.AT_1YEAR_EXPIRED:
                    break;
                default:
                    this.area_trial.Visibility = System.Windows.Visibility.Collapsed;
                    this.area_1year.Visibility = System.Windows.Visibility.Collapsed;
                    this.area_permanent.Visibility = System.Windows.Visibility.Collapsed;
                    break;
            }

            if (null != vm._sd)
            {
                if (at == MainWindowViewModel.AppType2.AT_TRIAL)
                {
                    string strTrialDescription = FindResource("Preference.authentication.trialversion.info.description").ToString();
                    // The expiry date is built at midnight, and ts.Days truncates toward zero. For
                    // example, an expiry 3.5 days ahead shows 3, and one half a day past shows 0.
                    DateTime dtExpire = new DateTime((int)(vm._sd.dtExpire.wYear), (int)(vm._sd.dtExpire.bMonth), (int)(vm._sd.dtExpire.bDay));
                    TimeSpan ts = dtExpire - DateTime.Now;
                    strTrialDescription = strTrialDescription.Replace("%D", ts.Days.ToString());
                    this.txt_trial_desc.Text = strTrialDescription;
                }
                if (at == MainWindowViewModel.AppType2.AT_1YEAR)
                {
                    string str1yearDescription = FindResource("Preference.authentication.1yearversion.info.description").ToString();
                    // The %Y, %M and %D markers are replaced with the expiry year, month and day
                    // fields as plain numbers.
                    str1yearDescription = str1yearDescription.Replace("%Y", vm._sd.dtExpire.wYear.ToString());
                    str1yearDescription = str1yearDescription.Replace("%M", vm._sd.dtExpire.bMonth.ToString());
                    str1yearDescription = str1yearDescription.Replace("%D", vm._sd.dtExpire.bDay.ToString());
                    this.txt_1year_description.Text = str1yearDescription;
                }
            }
        }

        /// <summary>
        /// Activates the typed code. On success the returned serial is set and its data read back.
        /// The view model's serial data, code key and serial key are updated, and the UI refreshed,
        /// only when activation, the read and the serial state all succeed. Each failure shows its
        /// own message instead.
        /// </summary>
        private void Btn_Certifiacation(object sender, RoutedEventArgs e)
        {
            string serial_string = string.Empty;
            ActivationFlags lflags = vm.ActivateLicense(strCode, ref serial_string);
            if (ActivationFlags.LA_OK == lflags)
            {
                // SetSerialNumber runs before GetSerialNumberData, so the data is read after the
                // new serial has been set.
                SerialStateFlags sflags = vm.SetSerialNumber(serial_string);
                NamespaceManaged.SerialNumberData sd = new NamespaceManaged.SerialNumberData();
                if (true == vm.GetSerialNumberData(ref sd))
                {
                    if (SerialStateFlags.SERIAL_STATE_FLAG_OK == sflags)
                    {
                        string strMsg2 = string.Empty;
                        strMsg2 += (string)this.FindResource("Message.authentication_success");
                        MessageDlg.Show(this, strMsg2, "", MessageDlgButton.OK);

                        vm._sd = sd;
                        vm.SetCodeKey(strCode);
                        vm.SetSerialKey(serial_string);

                        this.SetAppTypeUI(vm.CheckApplicationType2());
                    }
                    else
                    {
                        string strMsg2 = string.Empty;
                        strMsg2 += vm.GetLicensingMessageString(sflags);
                        MessageDlg.Show(this, strMsg2, "", MessageDlgButton.OK);
                    }
                }
                else
                {
                    MessageDlg.Show(this, "GetSerialNumberData error", "", MessageDlgButton.OK);
                }
            }
            else
            {
                string strMsg = "";
                strMsg = vm.GetActivationMessageString(lflags);
                MessageDlg.Show(this, strMsg, "", MessageDlgButton.OK);
            }
        }

        /// <summary>
        /// Opens the purchase link stored in the resources with the shell's default handler.
        /// </summary>
        private void Btn_PurchaseLicense(object sender, RoutedEventArgs e)
        {
            string Url = FindResource("Preference.authentication.purchase_license.link").ToString();
            System.Diagnostics.Process.Start(Url);
        }

        /// <summary>
        /// Deactivates using the stored serial key, read into a local that hides the strCode field.
        /// On success both keys are cleared and RequestDoProgOff is called on the main window.
        /// Otherwise the activation message for the returned flags is shown.
        /// </summary>
        private void Btn_Deauthentication(object sender, RoutedEventArgs e)
        {
            string strCode = vm.GetSerialKey();
            ActivationFlags lflags = vm.DeactivateLicense(strCode);
            if (ActivationFlags.LA_OK == lflags)
            {
                string strMsg = (string)this.FindResource("Message.authentication_elimination_success");
                MessageDlg.Show(this, strMsg, "", MessageDlgButton.OK);
                vm.SetCodeKey("");
                vm.SetSerialKey("");

                this.win_main.RequestDoProgOff();
            }
            else
            {
                string strMsg = "";
                strMsg = vm.GetActivationMessageString(lflags);
                MessageDlg.Show(this, strMsg, "", MessageDlgButton.OK);
            }
        }

        /// <summary>
        /// A trial license cannot turn this option on. The check is undone and a two-button dialog
        /// appears, labelled by resources. Choosing the first button (Yes) opens the introduction
        /// link. Other license types keep the check as set.
        /// </summary>
        private void CheckBox_NotUseInfoArea(object sender, RoutedEventArgs e)
        {
            CheckBox cbox = sender as CheckBox;

            if (null != cbox)
            {
                if (vm.CheckApplicationType2() == MainWindowViewModel.AppType2.AT_TRIAL)
                {
                    if (true == cbox.IsChecked)
                    {
                        cbox.IsChecked = false;
                        string strMsg = (string)this.FindResource("Message.alert_trial_cannot_use");

                        string[] arrBtns = { this.FindResource("Message.alert_trial_cannot_use.btn1").ToString(), this.FindResource("Common.close").ToString() };
                        MessageDlgResult res = MessageDlg.Show(this, strMsg, "", MessageDlgButton.YesNo, arrBtns);
                        if (MessageDlgResult.Yes == res)
                        {
                            strMsg = (string)this.FindResource("Authentication.introduce.link");
                            System.Diagnostics.Process.Start(strMsg);
                        }
                    }
                }
            }
        }
    }
}
