/*
 * Shows a modal message box and returns the button the user chose. Each public Show overload
 * creates a new MessageDlg and sets its owner. It then fills the title and description text, or in
 * the ContentControl overload blanks them and hosts the given control instead. Next it picks one
 * of four button panels, with optional custom captions. Finally it blocks in MyShowDialog and
 * reads the answer from res once that returns; the private setters only touch controls of that one
 * window, so calls share no state.
 */
using System.Windows;
using System.Windows.Controls;

namespace WpfApplication
{    
    public class MessageDlg : Win_MessageDlg
    {
        static public MessageDlgResult Show(string strDescription, string strTitle = "", MessageDlgButton type = MessageDlgButton.OK, string[] arrStrCustom = null)
        {
            return Show(null, strDescription, strTitle, type, arrStrCustom);
        }

        static public MessageDlgResult Show(Window owner, ContentControl content, MessageDlgButton type = MessageDlgButton.OK, string[] arrStrCustom = null)
        {
            var win		= new MessageDlg();
            if (win != null)
            {
                win.Owner = owner;
                // Passing an empty title makes SetTitle collapse the title label, so only the
                // custom content and the buttons are shown.
                SetTitle(win, "");
                SetDescription(win, "");
                SetButtonType(win, type, arrStrCustom);
                SetCustomElement(win, content);

                win.MyShowDialog();

                return win.res;
            }

            return MessageDlgResult.None;
        }

        static public MessageDlgResult Show(Window owner, string strDescription, string strTitle = "", MessageDlgButton type = MessageDlgButton.OK, string[] arrStrCustom = null)
        {
            var win = new MessageDlg();
            if (win != null)
            {
                win.Owner = owner;

                SetTitle(win, strTitle);
                SetDescription(win, strDescription);
                SetButtonType(win, type, arrStrCustom);

                win.MyShowDialog();

                return win.res;
            }

            return MessageDlgResult.None;
        }
        static private void SetDescription(MessageDlg win, string strDescription)
        {
            win.txt_description.Text = strDescription;
        }

        static private void SetTitle(MessageDlg win, string strTitle)
        {
            // An empty title hides the label entirely rather than leaving a blank line; any other
            // text goes into the label's Content.
            if (strTitle.Length == 0)
                win.txt_title.Visibility = Visibility.Collapsed;
            else
                win.txt_title.Content = strTitle;
        }

        static private void SetButtonType(MessageDlg win, MessageDlgButton type, string[] arrStrCustom)
        {
            Panel area = null;
            // Exactly one of the four button panels is made visible and kept in area for
            // relabelling; a value outside these four cases leaves every panel's visibility as
            // declared and area null, so custom captions are then ignored.
            switch (type)
            {
                case MessageDlgButton.OK:
                    area							= win.area_OK;
                    win.area_OK.Visibility			= Visibility.Visible;
                    win.area_OKCancel.Visibility	= Visibility.Collapsed;
                    win.area_YesNoCancel.Visibility = Visibility.Collapsed;
                    win.area_YesNo.Visibility = Visibility.Collapsed;
                    break;
                case MessageDlgButton.OKCancel:
                    area							= win.area_OKCancel;
                    win.area_OK.Visibility			= Visibility.Collapsed;
                    win.area_OKCancel.Visibility	= Visibility.Visible;
                    win.area_YesNoCancel.Visibility = Visibility.Collapsed;
                    win.area_YesNo.Visibility = Visibility.Collapsed;
                    break;
                case MessageDlgButton.YesNoCancel:
                    area							= win.area_YesNoCancel;
                    win.area_OK.Visibility			= Visibility.Collapsed;
                    win.area_OKCancel.Visibility	= Visibility.Collapsed;
                    win.area_YesNoCancel.Visibility = Visibility.Visible;
                    win.area_YesNo.Visibility = Visibility.Collapsed;
                    break;
                case MessageDlgButton.YesNo:
                    area = win.area_YesNo;
                    win.area_OK.Visibility = Visibility.Collapsed;
                    win.area_OKCancel.Visibility = Visibility.Collapsed;
                    win.area_YesNoCancel.Visibility = Visibility.Collapsed;
                    win.area_YesNo.Visibility = Visibility.Visible;
                    break;
            }

            // Custom captions are handed out in order to Button children only, so non-button
            // children do not use up a caption; extra captions are ignored and missing ones keep
            // the default text, e.g. two captions on the three-button YesNoCancel panel relabel
            // the first two and leave the third.
            if ((area != null) && (arrStrCustom != null))
            {
                int nIndex = 0;

                for (int i = 0; i < area.Children.Count; i++)
                {
		            var uiobj	= area.Children[i] as Button;
                    if (uiobj != null)
                    {
                        if (nIndex < arrStrCustom.Length)
                        {
                            uiobj.Content = arrStrCustom[nIndex];
                            // Keeping the designed width as MinWidth and then setting Width to NaN
                            // lets the button grow to fit a longer caption without shrinking below
                            // its original size.
                            uiobj.MinWidth = uiobj.Width;
                            uiobj.Width = double.NaN;
                        }
                        nIndex++;
                    }
                }
            }
        }

        static private void SetCustomElement(MessageDlg win, ContentControl content)
        {
            win.content.Content = content;
        }
    }
}
