/*
 * A button that adds a bool MainActivated dependency property, defaulting to false, which
 * bindings, styles and triggers can set like any other dependency property.
 */
using System.Windows;
using System.Windows.Controls;

namespace WpfApplication
{
    internal class CustomMainActivatedButton : Button
    {
        public static readonly DependencyProperty MainActivatedProperty = DependencyProperty.Register(
            "MainActivated", typeof(bool), typeof(CustomMainActivatedButton), new FrameworkPropertyMetadata(false, new PropertyChangedCallback(ChangeMainActivatedProperty)));

        public bool MainActivated { get { return (bool)GetValue(MainActivatedProperty); } set { SetValue(MainActivatedProperty, value); } }

        private static void ChangeMainActivatedProperty(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

    }
}
