using CLILordaZa;
using NamespaceManaged;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace WpfApplication
{
    /// <summary>
    /// Interaction logic for Win_TargetDevice_Popup.xaml: lists the playback devices (PC sound,
    /// recorded as loopback) or the microphones; picking one makes it the recording target.
    /// </summary>
    public partial class Win_TargetDevice_Popup : Window
    {
        MainWindowViewModel vm;
        CLordaZa gomrec;
        REC_TARGET target;
        bool bClosing = false;

        public Win_TargetDevice_Popup(REC_TARGET target)
        {
            vm = MainWindowViewModel.GetInstance();
            gomrec = CLordaZa.GetInstance();
            this.target = target;

            InitializeComponent();

            bool bLoopback = (target == REC_TARGET.RT_PCSOUND);
            string strCurrent = bLoopback ? vm.strTargetPCSound : vm.strTargetMic;
            foreach (sEndpointInfo info in gomrec.GetAudioEndpointLists())
            {
                if (info.bLoopback != bLoopback)
                    continue;

                ListBoxItem item = new ListBoxItem();
                item.Content = info.sName;
                item.Tag = info;
                list_device.Items.Add(item);
                if (info.sID == strCurrent)
                    list_device.SelectedItem = item;
            }
            // after the current device is marked, so that only the user's pick is handled
            list_device.SelectionChanged += list_device_SelectionChanged;
        }

        void list_device_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBoxItem item = list_device.SelectedItem as ListBoxItem;
            sEndpointInfo info = (item != null) ? item.Tag as sEndpointInfo : null;
            if (info == null)
                return;

            if (target == REC_TARGET.RT_PCSOUND)
                vm.strTargetPCSound = info.sID;
            else
                vm.strTargetMic = info.sID;
            vm.enumRecTarget = target;
            gomrec.SetEndpoint(info);
            Close();
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            // Closing deactivates the window too; Close may not be called again then.
            if (!bClosing)
                Close();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            bClosing = true;
            base.OnClosing(e);
        }
    }
}
