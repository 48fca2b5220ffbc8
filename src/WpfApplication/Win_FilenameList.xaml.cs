/*
 * Lets the user edit a list of filename rules, pick one with a radio button and confirm. Each rule
 * is a Con_FilenameList control in stack_list, loaded from the shared view model in main mode or
 * from the constructor's list in scheduler modes. On OK the edited list is written back to that
 * same source. Items call back into RequestDeleteItem and RequestEditStateOff, and the window
 * height follows the item count through CalcListHeight.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using System.Windows.Interop;

namespace WpfApplication
{
    /// <summary>
    /// Win_FilenameList.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class Win_FilenameList : IWin_Draggable
    {
        FileNameListType                type = FileNameListType.FNLT_MAIN;
        /// <summary>
        /// Index of the selected rule: the initial choice in scheduler modes and, after OK, the
        /// position of the checked item; Cancel leaves it unchanged.
        /// </summary>
        public int                      nSelected = -1;
        List<string>                    list_strFileNaming = null;
        string                          strDefault = string.Empty;
        int                             nMaxShowItems = 6;
        double                          fItemHeightBack = 40;

        MainWindowViewModel             vm = null;
        /// <summary>
        /// Set when OK inserted a rule on its own, so that answering No to the confirmation can
        /// take that top item back out.
        /// </summary>
        bool                            bAutoNew = false;

        public Win_FilenameList(FileNameListType type = FileNameListType.FNLT_MAIN, List<string> list_strFileNaming = null, int nIndex = 0)
        {
            this.type               = type;
            this.list_strFileNaming = list_strFileNaming;
            nSelected               = nIndex;

            vm = MainWindowViewModel.GetInstance();
            this.DataContext = vm;

            InitializeComponent();

            // The rule length is capped so the save folder plus name stays within 240 characters
            // with 5 to spare, and never above 140; a 60-character folder gives min(140, 175) =
            // 140, a 150-character folder gives 85.
            int nMaxLength      = 240 - vm.strSaveFolder.Length - 5;
                nMaxLength      = Math.Min(140, nMaxLength);

            txtNewName.MaxLength = nMaxLength;
        }

        public List<string> GetFileNameLists()
        {
            return list_strFileNaming;
        }

        private void  Window_Loaded(object sender, RoutedEventArgs e)
        {
            InitSetting();
        }

        private void InitSetting()
        {
            // Main mode lists the view model's rules in stored order and checks the one at
            // nFilenamingIndex only when that index lies within the list.
            if (type == FileNameListType.FNLT_MAIN)
            {
                foreach (string strFilename in vm.arrStrFilenaming)
                {
                    Add2List(strFilename, true);
                }
                if ((vm.nFilenamingIndex >= 0) && (stack_list.Children.Count > vm.nFilenamingIndex))
                {
                    var target      = stack_list.Children[vm.nFilenamingIndex] as Con_FilenameList;
                    if (target != null)
                        target.radio.IsChecked = true;
                }
                if ((vm.nFilenamingIndex >= 0) && (vm.arrStrFilenaming.Length >= vm.nFilenamingIndex + 1))
                    txtNewName.Text = strDefault = vm.arrStrFilenaming[vm.nFilenamingIndex];
            }
            else if ((type == FileNameListType.FNLT_SCHEDULER) || (type == FileNameListType.FNLT_SCHEDULER_RADIKO))
            {
                txt_sample.Text = this.FindResource("FilenameManager.format_advance").ToString();

                if ((list_strFileNaming != null) && (list_strFileNaming.Count > 0))
                {
                    foreach (string strFilename in list_strFileNaming)
                    {
                        bool    bDisable = false;
                        // Plain scheduler mode still shows rules containing %RN, %RD or %RT but
                        // disables them; the RADIKO variant keeps them enabled.
                        if (type == FileNameListType.FNLT_SCHEDULER)
                        {                            
                            if (strFilename.Contains("%RN") || strFilename.Contains("%RD") || strFilename.Contains("%RT"))
                            {
                                bDisable = true;
                            }
                        }

                        Add2List(strFilename, true, bDisable);
                    }

                    // Expects nSelected to be an index within the passed list, since both the
                    // checked item and the default text are read from that position.
                    var target = stack_list.Children[nSelected] as Con_FilenameList;
                    if (target != null)
                        target.radio.IsChecked = true;

                    txtNewName.Text = strDefault = list_strFileNaming[nSelected];
                }
            }
        }

        private void Button_OK(object sender, RoutedEventArgs e)
        {
            RequestEditStateOff(null);
            
            string[]                    arrStrResult = null;
            if (strDefault.CompareTo(txtNewName.Text) != 0)
            {
                var str = txtNewName.Text;
                // All returns true for an empty string, so an empty box is treated like whitespace
                // and adds nothing.
                if (str.All(Char.IsWhiteSpace) == false)
                {
                    bAutoNew = true;
                    Add2List(str);
                }
            }

            // An empty list is never saved: the first default sample is added as a new rule
            // instead.
            if (stack_list.Children.Count <= 0)
            {
                bAutoNew = true;
                Add2List(this.FindResource("FilenameManager.sample.default1").ToString());
            }

            int     nSize = stack_list.Children.Count;
            arrStrResult = new string[nSize];
            int     nIndex = 0;
            // Builds the result in display order and records the checked item's position; if
            // nothing is checked, nSelected keeps its earlier value and falls back to 0 below only
            // when it is -1.
            foreach (Con_FilenameList item in stack_list.Children)
            {
                if (item.radio.IsChecked.GetValueOrDefault() == true)
                {
                    nSelected = nIndex;
                }
                arrStrResult[nIndex++] = item.MyText;
            }

            {
                bool bModified = false;
                foreach(Con_FilenameList item in stack_list.Children)
                {
                    // The list counts as modified if any item is still tagged as new or its text
                    // differs from the text it was created with.
                    if ((item.Tag != null) && item.Tag.ToString().CompareTo("new") == 0)
                    {
                        bModified = true;
                        break;
                    }

                    if (item.InitText.CompareTo(item.MyText) != 0)
                    {
                        bModified = true;
                        break;
                    }         
                }

                if (bModified == true)
                {
                    if (MessageDlg.Show(this, this.FindResource("Message.warningnewrule").ToString(), "", MessageDlgButton.YesNo) == MessageDlgResult.No)
                    {
                        // Answering No keeps the dialog open; a rule inserted by this OK sits at
                        // index 0, so it is removed and the item at nSelected is checked again.
                        if (bAutoNew)
                        {
                            stack_list.Children.RemoveAt(0);
                            bAutoNew = false;
                            if (stack_list.Children.Count > nSelected)
                            {
                                var target = stack_list.Children[nSelected] as Con_FilenameList;
                                if (target != null)
                                    target.radio.IsChecked = true;
                            }
                        }
                        return;
                    }
                }

                if (nSelected == -1)
                {
                    if (stack_list.Children.Count > 0)
                        nSelected = 0;
                }

                if (type == FileNameListType.FNLT_MAIN)
                {
                    vm.arrStrFilenaming = arrStrResult;
                }
                else if ((type == FileNameListType.FNLT_SCHEDULER) || (type == FileNameListType.FNLT_SCHEDULER_RADIKO))
                {
                    // The caller's list is cleared and refilled in place rather than replaced, so
                    // the reference returned by GetFileNameLists sees the new rules.
                    list_strFileNaming.Clear();
                    foreach (var item in arrStrResult)
                        list_strFileNaming.Add(item);
                }

                DialogResult = true;
                MyClose();
            }

        }

        private void Button_Cancel(object sender, RoutedEventArgs e)
        {
            MyClose();
        }

        private void Button_Reset(object sender, RoutedEventArgs e)
        {
            ResetFileNameRule();
        }

        private void Button_Add(object sender, RoutedEventArgs e)
        {           
            string newname = txtNewName.Text;
            newname = newname.Trim();
            // The name is trimmed first, so a box holding only spaces is rejected with a prompt.
            if (newname.All(Char.IsWhiteSpace) == true)
            {
                MessageDlg.Show(this, this.FindResource("Message.input_filenamingrule").ToString());
                return;
            }

            var bExistsSameRule = CheckExistsFilenameRule(newname);
            if (bExistsSameRule == false)
            {
                strDefault = newname;
                Add2List(newname);
            }
            else
            {
                MessageDlg.Show(this, this.FindResource("Message.exists_filenamingrule").ToString());
            }
        }

        private bool CheckExistsFilenameRule(string str)
        {
            bool bFind = false;
            for (int nIndex = 0; nIndex < stack_list.Children.Count; nIndex++)
            {
                var item = stack_list.Children[nIndex] as Con_FilenameList;
                // The comparison is exact and case-sensitive, so rules that differ only in letter
                // case are both allowed.
                if (item.MyText == str)
                {
                    bFind = true;
                    break;
                }
            }
            return bFind;
        }

        private Con_FilenameList CreateFilenameItem(string str)
        {
            return new Con_FilenameList(str, this, txtNewName.MaxLength);
        }

        private void Add2List(string str, bool bInit = false, bool bDisabled = false)
        {
            var item            = CreateFilenameItem(str);
            // Height and disabling are applied once the item has loaded, so the new item is
            // already counted when CalcListHeight runs.
            item.Loaded += new RoutedEventHandler((sender, e) =>                
            {
                CalcListHeight(item);

                if (bDisabled == true)
                    item.IsEnabled = false;
            });


            // User-added rules go to the top, are tagged new for the modification check on OK and
            // become the only checked item; initial rules are appended at the end with no tag or
            // check change.
            if (bInit == false)
            {
                stack_list.Children.Insert(0, item);
                item.Tag        = "new";
                foreach(Con_FilenameList con in stack_list.Children)
                {
                    con.radio.IsChecked = false;
                }
                item.radio.IsChecked = true;
            }
            else
            {
                stack_list.Children.Add(item);
            }
        }

        public void RequestDeleteItem(Con_FilenameList con)
        {
            DeleteElement(con);
        }

        private void DeleteElement(UIElement element)
        {
            var target = (Con_FilenameList ) element;
            // The checked state is read before removal so that deleting the selected rule can move
            // the selection to the first remaining item.
            var bChecked = target.radio.IsChecked;
            stack_list.Children.Remove(target);
            CalcListHeight(target);

            if (bChecked == true)
            {
                if (stack_list.Children.Count > 0)
                {
                    var first = stack_list.Children[0] as Con_FilenameList;
                    if (first != null)
                        first.radio.IsChecked = true;
                }
            }
        }

        private void CalcListHeight(Con_FilenameList con)
        {
            if (con != null)
            {
                double fItemHeight = 40;
                // At most nMaxShowItems rows of 40 are shown before scrolling, and a 40-high
                // spacer is added until that limit is reached; 3 items give a scroll area of 120,
                // spacer 40 and window 419, while 8 items give 240, 0 and 499.
                int nItemCounts = Math.Min(stack_list.Children.Count, nMaxShowItems);

                scrollview.Height = nItemCounts * fItemHeight;
                grid_dummy.Height = (nItemCounts == nMaxShowItems) ? 0 : fItemHeight;
                this.Height = 260 + scrollview.Height + grid_dummy.Height - 1;
            }
            else
            {
                scrollview.Height = 0;
                grid_dummy.Height = fItemHeightBack;
            }
        }

        public void RequestEditStateOff(Con_FilenameList con)
        {
            foreach (Con_FilenameList item in stack_list.Children)
            {
                if (con != item)
                {
                    item.SetMode(Con_FilenameList.MODE.MODE_STATIC);
                }
            }
        }        

        private void txtNewName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtNewName.Text.All(Char.IsWhiteSpace) == true)
                Btn_plus.IsEnabled = false;
            else
                Btn_plus.IsEnabled = true;

            var nPrevPos = txtNewName.SelectionStart;
            // Setting Text below raises this handler again, which then finds the cleaned text
            // unchanged and stops; the caret goes one place before its previous position, e.g.
            // from 5 to 4.
            var text = MainWindowViewModel.CheckFilenameString(txtNewName.Text, this);
            if (text != txtNewName.Text)
            {
                txtNewName.Text = text;
                txtNewName.Select(nPrevPos - 1, 0);
            }
        }

        private void txtNewName_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {                    
            RequestEditStateOff(null);
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            RequestEditStateOff(null);
            base.OnMouseDown(e);
        }

        private void ResetFileNameRule()
        {
            stack_list.Children.Clear();

            // Rebuilds the list from the default1 to default5 resources, appending each non-empty
            // one in order; heights are recalculated as each item loads.
            for (int i = 0; i < 5; i++)
            {
                var strSampleKey = string.Format("FilenameManager.sample.default{0}", i + 1);
                var initString = this.FindResource(strSampleKey).ToString();
                if (string.IsNullOrEmpty(initString) == false)
                {
                    Add2List(initString, true);
                }
            }            
        }
    }
}
