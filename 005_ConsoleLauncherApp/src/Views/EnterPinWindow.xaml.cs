/*
 * Code-behind for the PIN entry window, whose only behaviour is letting the user drag it with the
 * left mouse button, with no view model condition.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Console_Launcher_App.Views
{
    /// <summary>
    /// Interaction logic for EnterPinWindow.xaml
    /// </summary>
    public partial class EnterPinWindow : Window
    {
        public EnterPinWindow()
        {
            InitializeComponent();
        }

        void Window_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }
    }
}
