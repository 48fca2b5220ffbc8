/*
 * Runs a modal Save As dialog backed by the shared MainWindowViewModel instance. On load, an
 * editable combo box is filled from vm.arrStrFilenaming, showing each pattern as a converted
 * sample with the raw pattern in Tag. Typed text is filtered through CheckFilenameString. Save or
 * Return turns the text into a full path. If no file exists there, it stores that path and writes
 * the auto-name flag and last chosen index back to the view model before closing with DialogResult
 * true; otherwise it warns and stays open.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.IO;

namespace WpfApplication {
    /// <summary>
    /// Interaction logic for Win_SaveDlg.xaml
    /// </summary>
    public partial class Win_SaveDlg : IWin_Draggable {
        MainWindowViewModel vm;
        public Win_SaveDlg() {
            vm = MainWindowViewModel.GetInstance();

            InitializeComponent();
            combo_samplename.IsEditable = true;
            // An editable ComboBox has no TextChanged event of its own, so this catches the
            // bubbling TextChanged raised by its inner text box.
            combo_samplename.AddHandler(
              TextBox.TextChangedEvent,
              new TextChangedEventHandler(combo_samplename_TextChanged));
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            InitSetting();
        }

        private void combo_samplename_TextChanged(object sender, TextChangedEventArgs e) {
            var s = combo_samplename.Text;
            if (s != null) {
                // PART_EditableTextBox is the template's inner text box, whose caret position must
                // be read before the text is replaced and restored after.
                TextBox inp = (TextBox)combo_samplename.Template.FindName("PART_EditableTextBox", combo_samplename);
                if (inp != null) {
                    int nCaret = inp.SelectionStart;
                    string s2 = MainWindowViewModel.CheckFilenameString(s, this);
                    if (s2 != s) {
                        combo_samplename.Text = s2;
                        inp.Select(nCaret - 1, 0); //한칸씩 뒤로가는 문제 수정
                    }
                }
            }
        }

        private void InitSetting() {
            //자동 파일 이름 꾸미기 설정 로딩
            combo_samplename.Items.Clear();
            foreach (var s in vm.arrStrFilenaming) {
                ComboBoxItem item = new ComboBoxItem();
                item.Content = vm.ConversionFileFormatString(s, MainWindowViewModel.FORMATTYPE.TYPE_CURRENTSTRING, true);
                item.Tag = s;
                combo_samplename.Items.Add(item);
            }
            combo_samplename.SelectedIndex = vm.nFilenamingIndex;

            //파일이름 편집 창 텍스트 시작부분부터 보이도록 해줌
            TextBox inp = (TextBox)combo_samplename.Template.FindName("PART_EditableTextBox", combo_samplename);
            if (inp != null) {
                combo_samplename.Focus();
                inp.SelectAll();
            }

            //Save As 창 편집할 수 있는 파일이름의 길이를 설정해줌
            var inp2 = combo_samplename.Template.FindName("PART_EditableTextBox", combo_samplename);
            if (inp2 != null) {
                // The edit length leaves room in a 240-character budget for the save folder plus
                // five characters, then is capped at 140; a 60-character folder gives 240-60-5 =
                // 175, capped to 140, while a 150-character folder gives 85.
                int nMaxLength = 240 - vm.strSaveFolder.Length - 5;
                nMaxLength = Math.Min(140, nMaxLength);
                ((TextBox)inp2).MaxLength = nMaxLength;
            }
        }

        private void Btn_Save(object sender, RoutedEventArgs e) {
            SaveAndClose();
        }

        private void Btn_Delete(object sender, RoutedEventArgs e) {
            NotSaveAndClose();
        }

        private void Btn_Exit(object sender, RoutedEventArgs e) {
            NotSaveAndClose();
        }

        public string strTargetName {
            get;
            set;
        }

        void SaveAndClose() {
            strTargetName = combo_samplename.Text;
            // The full path, not the typed text, is both what is checked for an existing file and
            // what the caller finally reads from strTargetName.
            string s = vm.ConversionFileFormatString(strTargetName, MainWindowViewModel.FORMATTYPE.TYPE_FULLPATH, false);
            //it can't save in the name that already exist
            if (System.IO.File.Exists(s)) {
                MessageDlg.Show(this, FindResource("Message.warningrename_exist").ToString(),
                    "", MessageDlgButton.OK);
                TextBox inp = (TextBox)combo_samplename.Template.FindName("PART_EditableTextBox", combo_samplename);
                if (inp != null) {
                    combo_samplename.Focus();
                    inp.SelectAll();
                }
            }
            else {
                strTargetName = s;
                //check & update auto save file name option
                vm.bAutoFileName = check_autosave.IsChecked == true;

                //새로운 파일 이름 입력시 마지막 선택된 항목 수정 안되도록
                vm.nFilenamingIndex = nIndexOption;

                this.DialogResult = true;
                MyClose();
            }
        }
        void NotSaveAndClose() {
            MyClose();
        }
        protected override void OnPreviewKeyDown(KeyEventArgs e) {
            // b records whether Return or Escape was acted on, so only those two keys are marked
            // Handled; other keys reach the focused control.
            bool b = true;
            if (e.Key == Key.Return) {
                SaveAndClose();
            }
            else if (e.Key == Key.Escape) {
                NotSaveAndClose();
            }
            else {
                b = false;
            }

            if (b) {
                e.Handled = true;
            }

            base.OnPreviewKeyDown(e);
        }

        //파일명이 수정되어도 팝 리스트의 선택된 아이템을 기억하도록
        private int nIndexOption { get; set; }
        public int nIndex { get; set; }
        private void combo_samplename_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            nIndex = combo_samplename.SelectedIndex;
            // Skipping -1 keeps nIndexOption at the last item actually picked from the list.
            if (nIndex != -1) {
                nIndexOption = nIndex;
            }
        }
    }
}
