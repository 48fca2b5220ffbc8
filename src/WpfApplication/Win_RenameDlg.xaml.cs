/*
 * Runs a modal rename dialog. The constructor puts the current name in a text box with a length
 * cap, and every edit is passed through MainWindowViewModel.CheckFilenameString. OK or Return
 * copies the text into strNewName and sets DialogResult true before closing, while Cancel and Exit
 * close without touching either.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace WpfApplication {
    /// <summary>
    /// Interaction logic for Win_RenameDlg.xaml
    /// </summary>
    public partial class Win_RenameDlg : IWin_Draggable {
        public string strNewName;
        public Win_RenameDlg(string str, int nLengthAvailable) {
            InitializeComponent();

            // The cap is the smaller of 140 and nLengthAvailable, so 200 available gives 140 and
            // 90 available gives 90.
            txtbox_main.MaxLength = Math.Min(140, nLengthAvailable);
            txtbox_main.Text = str;
            txtbox_main.Focus();
        }
        private void BtnClick_OK(object sender, RoutedEventArgs e) {
            CloseWithSaveChange();
        }

        private void txtbox_main_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                CloseWithSaveChange();
            }
        }

        private void CloseWithSaveChange() {
            // strNewName is assigned only here, so callers should read it only when DialogResult
            // is true.
            strNewName = txtbox_main.Text;
            this.DialogResult = true;
            MyClose();
        }

        private void txtbox_main_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e) {
            int nCaret = txtbox_main.SelectionStart;
            string s = MainWindowViewModel.CheckFilenameString(txtbox_main.Text, this);
            if (s != txtbox_main.Text) {
                txtbox_main.Text = s;
                // Reassigning Text moves the caret, so it is put back one place left of where it
                // stood, which fits the filter having dropped the one character just typed.
                txtbox_main.Select(nCaret - 1, 0); //한칸씩 뒤로가는 문제 수정
            }
        }

        private void Btn_Cancel(object sender, RoutedEventArgs e) {
            CloseWithoutSaveChange();
        }
        private void Btn_Exit(object sender, RoutedEventArgs e) {
            CloseWithoutSaveChange();
        }
        private void CloseWithoutSaveChange() {
            MyClose();
        }
    }
}
