/*
 * Drives the licence dialog: the constructor turns the passed licence into an app-type value, and
 * the Loaded handler fills the expiry texts and switches panels and buttons to match that type.
 * The user types a code into four boxes that advance focus and rebuild one hyphen-joined code, or
 * pastes a whole code that is split across them. Certifying, or falling back to the stored trial
 * code, runs activate, store serial, read serial data, check state, in that order. Only that path,
 * a continuing trial and OK set exittype to ET_CONTINUE before closing; the exit buttons set
 * ET_EXIT.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NamespaceManaged;

namespace WpfApplication
{
    /// <summary>
    /// Win_Authentication.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class Win_Authentication : IWin_Draggable
    {
        /// <summary>
        /// How the dialog ended: ET_CONTINUE after a successful activation, a continuing trial or
        /// OK, and ET_EXIT from either exit button or when closed without setting it.
        /// </summary>
        public enum ExitType
        {
            ET_EXIT,
            ET_CONTINUE
        }

        /// <summary>
        /// Starts as ET_EXIT, so any close that does not go through a continue path reports an
        /// exit.
        /// </summary>
        public ExitType exittype = ExitType.ET_EXIT;

        /// <summary>
        /// View model singleton that does all activation, serial and message work for the buttons
        /// below.
        /// </summary>
        private MainWindowViewModel vm;
        /// <summary>
        /// App type derived once in the constructor; it selects the panel layout and decides what
        /// Button_CertificationLater and Button_ExitX do.
        /// </summary>
        private MainWindowViewModel.AppType2 at;
        /// <summary>
        /// Licence serial data whose expiry date fills the description texts; InitSetting skips
        /// them when this is null.
        /// </summary>
        private NamespaceManaged.SerialNumberData sd;
        private NamespaceManaged.ActivationFlags flag;
        private NamespaceManaged.SerialStateFlags serialstate;

        /// <summary>
        /// Hyphen-joined code from the four boxes, rebuilt on every text change and passed to
        /// activation.
        /// </summary>
        private string strCode;

        /// <summary>
        /// Copies the licence parts into fields before InitializeComponent, so they are ready when
        /// Loaded fires.
        /// </summary>
        public Win_Authentication(MainWindowViewModel.xLicense license)
        {
            vm = MainWindowViewModel.GetInstance();
            at = vm.ParseLicense(license);

            sd = license.sd;
            flag = license.activation;
            serialstate = license.serialstate;

            InitializeComponent();

            // Turns off the base window's Escape-key handling for this dialog.
            this.bAllowEscapeKey = false;

            //when pasting from the clipboard
            DataObject.AddPastingHandler(edit1, OnPaste);
        }

        /// <summary>
        /// Spreads a pasted full code across the four boxes when it splits on '-' into exactly four
        /// parts, such as "AAAA-BBBB-CCCC-DDDD"; text with any other number of parts, such as
        /// "AB-CD", is left to the normal paste.
        /// </summary>
        private void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            bool isText = e.SourceDataObject.GetDataPresent(DataFormats.UnicodeText, true);
            // Non-text clipboard data is ignored here.
            if (!isText) return;

            string text = e.SourceDataObject.GetData(DataFormats.UnicodeText) as string;

            string[] ns = text.Split('-');
            if (ns.Length == 4)
            {
                // Each Text assignment raises edit_TextChanged, so strCode and the button state
                // follow the pasted parts.
                edit1.Text = ns[0];
                edit2.Text = ns[1];
                edit3.Text = ns[2];
                edit4.Text = ns[3];
            }
        }

        /// <summary>
        /// Puts the expiry year, month and day into two localized resource strings by replacing
        /// their %Y, %M and %D placeholders.
        /// </summary>
        private void InitSetting()
        {
            if (this.sd != null)
            {
                // The numbers come from int.ToString with no padding, so month 3 appears as "3",
                // not "03".
                int resultYear = sd.dtExpire.wYear;
                int resultMonth = sd.dtExpire.bMonth;
                int resultDay = sd.dtExpire.bDay;

                string ment1 = this.FindResource("Authentication.1yearversion.description").ToString();
                ment1 = ment1.Replace("%Y", resultYear.ToString());
                ment1 = ment1.Replace("%M", resultMonth.ToString());
                ment1 = ment1.Replace("%D", resultDay.ToString());

                txt_1yeardesc.Text = ment1;

                string ment2 = this.FindResource("Authentication.trialversion.info.description2").ToString();
                ment2 = ment2.Replace("%Y", resultYear.ToString());
                ment2 = ment2.Replace("%M", resultMonth.ToString());
                ment2 = ment2.Replace("%D", resultDay.ToString());

                txt_trial_dayinfo.Text = ment2;
            }
        }

        /// <summary>
        /// Fills the texts first, then sets which panels and buttons show.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            InitSetting();
            SetAppTypeUI(at);
        }

        /// <summary>
        /// Shows the panel set for one app type; each case changes only the elements it names, so
        /// anything else keeps its XAML or earlier state.
        /// </summary>
        private void SetAppTypeUI(MainWindowViewModel.AppType2 at)
        {
            {
                // Hidden first so that only the cases that set it Visible show the error area;
                // AT_PERMANENT changes nothing else.
                area_error.Visibility = Visibility.Hidden;
            }

            switch (at)
            {
                // Unregistered: trial panel with certify and later buttons, but the expiry line is
                // hidden because there is no trial date yet.
                case MainWindowViewModel.AppType2.AT_NOTREGISTERED:
                    {
                        area_trial.Visibility = Visibility.Visible;
                        area_1year.Visibility = Visibility.Hidden;

                        btn_certification.Visibility = Visibility.Visible;
                        btn_trial_certification_later.Visibility = Visibility.Visible;
                        btn_trial_exit.Visibility = Visibility.Hidden;

                        area_trial_description.Visibility = Visibility.Visible;
                        area_trial_expired_description.Visibility = Visibility.Hidden;
                        txt_trial_dayinfo.Visibility = Visibility.Hidden;
                    }
                    break;
                case MainWindowViewModel.AppType2.AT_FAIL_ACTIVATION:
                    {
                        area_trial.Visibility = Visibility.Hidden;
                        area_1year.Visibility = Visibility.Hidden;
                        area_error.Visibility = Visibility.Visible;

                        // Activation failure shows the error area with an empty title and
                        // description.
                        txt_error_title.Content = "";
                        txt_error_description.Text = "";
                    }
                    break;
                case MainWindowViewModel.AppType2.AT_FAIL_SERIALNUMBER:
                    {
                        area_trial.Visibility = Visibility.Hidden;
                        area_1year.Visibility = Visibility.Hidden;
                        area_error.Visibility = Visibility.Visible;
                    }

                    break;
                case MainWindowViewModel.AppType2.AT_UNKNOWN_USERDATA_EXPIRED:
                    {
                        area_trial.Visibility = Visibility.Hidden;
                        area_1year.Visibility = Visibility.Hidden;
                        area_error.Visibility = Visibility.Visible;
                    }
                    break;
                case MainWindowViewModel.AppType2.AT_UNKNOWN_USERDATA_SUCCESS:
                    {
                        area_trial.Visibility = Visibility.Hidden;
                        area_1year.Visibility = Visibility.Hidden;
                        area_error.Visibility = Visibility.Visible;
                    }
                    break;
                case MainWindowViewModel.AppType2.AT_ERR_ETC:
                    {
                        area_trial.Visibility = Visibility.Hidden;
                        area_1year.Visibility = Visibility.Hidden;
                        area_error.Visibility = Visibility.Visible;
                    }
                    break;
                // Expired trial: the later button gives way to the exit button and the expired
                // description replaces the normal one.
                case MainWindowViewModel.AppType2.AT_TRIAL_EXPIRED:
                    {
                        area_trial.Visibility = Visibility.Visible;
                        area_1year.Visibility = Visibility.Hidden;

                        btn_certification.Visibility = Visibility.Visible;
                        btn_trial_certification_later.Visibility = Visibility.Hidden;
                        btn_trial_exit.Visibility = Visibility.Visible;

                        area_trial_description.Visibility = Visibility.Hidden;
                        area_trial_expired_description.Visibility = Visibility.Visible;
                    }
                    break;
                case MainWindowViewModel.AppType2.AT_1YEAR_EXPIRED:
                    {
                        area_trial.Visibility = Visibility.Hidden;
                        area_1year.Visibility = Visibility.Hidden;
                        area_error.Visibility = Visibility.Visible;
                    }
                    break;
                // Running trial: same as unregistered except that the expiry line is shown.
                case MainWindowViewModel.AppType2.AT_TRIAL:
                    {
                        area_trial.Visibility = Visibility.Visible;
                        area_1year.Visibility = Visibility.Hidden;

                        btn_certification.Visibility = Visibility.Visible;
                        btn_trial_certification_later.Visibility = Visibility.Visible;
                        btn_trial_exit.Visibility = Visibility.Hidden;

                        area_trial_description.Visibility = Visibility.Visible;
                        area_trial_expired_description.Visibility = Visibility.Hidden;

                        txt_trial_dayinfo.Visibility = Visibility.Visible;
                    }
                    break;
                case MainWindowViewModel.AppType2.AT_1YEAR:
                    {
                        area_trial.Visibility = Visibility.Hidden;
                        area_1year.Visibility = Visibility.Visible;
                    }
                    break;
                case MainWindowViewModel.AppType2.AT_PERMANENT:
                    {
                    }
                    break;
                default:
                    {
                        area_trial.Visibility = Visibility.Hidden;
                        area_1year.Visibility = Visibility.Hidden;
                        area_error.Visibility = Visibility.Visible;
                    }
                    break;
            }
        }

        /// <summary>
        /// Shared by the four code boxes: moves focus on when a box is full, rebuilds strCode and
        /// enables certification only at full length.
        /// </summary>
        private void edit_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = sender as TextBox;

            if (textBox != null)
            {
                // A full box moves focus to the next element in tab order, so typing runs on
                // across the boxes.
                if (textBox.Text.Length == textBox.MaxLength) // 현재 편집중인 텍스트박스 글자 길이가 이미 맥스값과 같다면
                {
                    TraversalRequest traversalRequest = new TraversalRequest(FocusNavigationDirection.Next);

                    // 다음 텍스트 박스로 포커스를 이동
                    UIElement element = Keyboard.FocusedElement as UIElement;
                    if (element != null)
                    {
                        // Focus moves from whichever element holds keyboard focus, which need not
                        // be the sender.
                        element.MoveFocus(traversalRequest);
                    }
                }

                // Three hyphens are always added, so the length is the sum of the four boxes plus
                // 3.
                strCode = edit1.Text + "-" + edit2.Text + "-" + edit3.Text + "-" + edit4.Text;
            }

            // 16 + 3 = 19 means the four boxes hold 16 characters in total, for example
            // "ABCD-EFGH-IJKL-MNOP".
            btn_certification.IsEnabled = (strCode.Length == (16 + 3)) ? true : false;
        }

        /// <summary>
        /// Opens the resource link through Process.Start, which hands it to the shell; the dialog
        /// stays open.
        /// </summary>
        private void Button_About(object sender, RoutedEventArgs e)
        {
            string v = this.FindResource("Authentication.introduce.link").ToString();
            System.Diagnostics.Process.Start(v);
        }


        private void Button_PurchaseLicense(object sender, RoutedEventArgs e)
        {
            string v = this.FindResource("Authentication.purchase.link").ToString();
            System.Diagnostics.Process.Start(v);
        }

        /// <summary>
        /// Activates strCode and, on success, stores the returned activation code as the serial,
        /// reads back its data and checks its state; on any failure a message is shown and the
        /// dialog stays open for another try.
        /// </summary>
        private void Button_Certification(object sender, RoutedEventArgs e)
        {
            string activationCode = string.Empty;
            // On LA_OK activationCode holds the value that SetSerialNumber needs next.
            ActivationFlags retvalue = vm.ActivateLicense(strCode, ref activationCode);
            if (retvalue != ActivationFlags.LA_OK)
            {
                System.Windows.Window win = this;
                string ment = vm.GetActivationMessageString(retvalue);
                MessageDlg.Show(win, ment);
            }
            else
            {
                // The state result is kept and checked only after the serial data has been read.
                SerialStateFlags yyy = vm.SetSerialNumber(activationCode);

                SerialNumberData data = new SerialNumberData();
                // A failed read ends here, whatever state SetSerialNumber returned.
                if (vm.GetSerialNumberData(ref data) == false)
                {
                    System.Windows.Window win = this;
                    MessageDlg.Show(win, "GetSerialNumberData error");
                    return;
                }
                else
                {
                    if (yyy == SerialStateFlags.SERIAL_STATE_FLAG_OK)
                    {
                        System.Windows.Window win = this;
                        System.Text.StringBuilder ment = new System.Text.StringBuilder();
                        ment.Append(this.FindResource("Message.authentication_success").ToString());
                        MessageDlg.Show(win, ment.ToString());

                        {
                            // The new data, code and serial are stored in the view model only when
                            // the state is SERIAL_STATE_FLAG_OK.
                            vm._sd = data;

                            vm.SetCodeKey(strCode);           // 인증코드 전역변수 설정
                            vm.SetSerialKey(activationCode);  // 시리얼넘버 전역변수 설정
                        }

                        exittype = ExitType.ET_CONTINUE;
                        // ET_CONTINUE is set before closing so the result is in place once the
                        // dialog ends.
                        this.MyClose();
                    }
                    else
                    {
                        System.Windows.Window win = this;
                        System.Text.StringBuilder ment = new System.Text.StringBuilder();
                        // A state other than OK is turned into its licensing message.
                        ment.Append(vm.GetLicensingMessageString(yyy));
                        MessageDlg.Show(win, ment.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Unregistered users activate the stored trial code; a running trial just continues; the
        /// other app types leave this button with no effect.
        /// </summary>
        private void Button_CertificationLater(object sender, RoutedEventArgs e)
        {
            if (at == MainWindowViewModel.AppType2.AT_NOTREGISTERED)
            {
                string trialcode = string.Empty;
                // A return value of 0 is taken as success; any other value shows the trial-code
                // failure message.
                if (vm.RetrieveTrialCodeKey(ref trialcode) == 0)
                {
                    string activationCode = string.Empty;
                    // From here the steps match Button_Certification, with trialcode in place of
                    // the typed code.
                    ActivationFlags retvalue = vm.ActivateLicense(trialcode, ref activationCode);
                    if (retvalue != ActivationFlags.LA_OK)
                    {
                        System.Windows.Window win = this;
                        string ment = vm.GetActivationMessageString(retvalue);
                        MessageDlg.Show(win, ment);
                    }
                    else
                    {
                        SerialStateFlags yyy = vm.SetSerialNumber(activationCode);

                        SerialNumberData data = new SerialNumberData();
                        if (vm.GetSerialNumberData(ref data) == false)
                        {
                            System.Windows.Window win = this;
                            MessageDlg.Show(win, "GetSerialNumberData error");
                            return;
                        }
                        else
                        {
                            if (yyy == SerialStateFlags.SERIAL_STATE_FLAG_OK)
                            {
                                System.Windows.Window win = this;
                                System.Text.StringBuilder ment = new System.Text.StringBuilder();
                                ment.Append(this.FindResource("Message.authentication_success").ToString());
                                MessageDlg.Show(win, ment.ToString());

                                {
                                    vm._sd = data;

                                    // The trial code, not anything typed, is saved as the code
                                    // key.
                                    vm.SetCodeKey(trialcode);           // 인증코드 전역변수 설정
                                    vm.SetSerialKey(activationCode);  // 시리얼넘버 전역변수 설정
                                }

                                exittype = ExitType.ET_CONTINUE;
                                this.MyClose();
                            }
                            else
                            {
                                System.Windows.Window win = this;
                                System.Text.StringBuilder ment = new System.Text.StringBuilder();
                                ment.Append(vm.GetLicensingMessageString(yyy));
                                MessageDlg.Show(win, ment.ToString());
                            }
                        }
                    }
                }
                else
                {
                    string ment = this.FindResource("Message.authentication_trailcode_fail").ToString();
                    {
                        System.Windows.Window win = this;
                        MessageDlg.Show(win, ment);
                        return;
                    }
                }
            }
            else if (at == MainWindowViewModel.AppType2.AT_TRIAL)
            {
                {
                    exittype = ExitType.ET_CONTINUE;
                    this.MyClose();
                }
            }
        }

        /// <summary>
        /// Opens the about link and then closes with ET_EXIT.
        /// </summary>
        private void Button_Exit(object sender, RoutedEventArgs e)
        {
            string v = this.FindResource("Authentication.about.link").ToString();
            System.Diagnostics.Process.Start(v);
            exittype = ExitType.ET_EXIT;
            this.MyClose();
        }

        /// <summary>
        /// Like Button_Exit, but an AT_1YEAR licence closes without opening the link.
        /// </summary>
        private void Button_ExitX(object sender, RoutedEventArgs e)
        {
            if (at != MainWindowViewModel.AppType2.AT_1YEAR)
            {
                string v = this.FindResource("Authentication.about.link").ToString();
                System.Diagnostics.Process.Start(v);
            }
            exittype = ExitType.ET_EXIT;
            this.MyClose();
        }

        /// <summary>
        /// Opens the renewal link and leaves the dialog open.
        /// </summary>
        private void Button_Renewal(object sender, RoutedEventArgs e)
        {
            string v = this.FindResource("Authentication.purchase_renewal.link").ToString();
            System.Diagnostics.Process.Start(v);
        }

        /// <summary>
        /// Closes and lets the app go on.
        /// </summary>
        private void Button_OK(object sender, RoutedEventArgs e)
        {
            exittype = ExitType.ET_CONTINUE;
            this.MyClose();
        }

    }
}
