/*
 * Small popup that counts button clicks: OnButtonClick raises the ClickCount dependency property,
 * which starts at 0 and is shown through a TextBlock binding, while a Loaded trigger spins the
 * image once.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Samples
{
    public partial class FancyPopup : System.Windows.Controls.UserControl
    {
        public static readonly DependencyProperty ClickCountProperty =
            DependencyProperty.Register("ClickCount",
                                        typeof(int),
                                        typeof(FancyPopup),
                                        new FrameworkPropertyMetadata(0));

        public FancyPopup()
        {
            InitializeComponent();
        }

        public int ClickCount
        {
            get { return (int)GetValue(ClickCountProperty); }
            set { SetValue(ClickCountProperty, value); }
        }

        private void OnButtonClick(object sender, RoutedEventArgs e)
        {
            // The increment goes through SetValue, so the bound TextBlock updates.
            ClickCount += 1;
        }
    }
}
