/*
 * Code-behind for the sign-in window. It lets the user drag the window, copies each password
 * change into the data context, and on closing asks a LoginViewModel to close the application.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Console_Launcher_App.ViewModel;

namespace Console_Launcher_App
{
    /// <summary>
    /// Interaction logic for LoginWindow.xaml
    /// </summary>
    public partial class LoginWindow : Window
    {
        /// <summary>
        /// When false, closing this window skips the close-application command.
        /// </summary>
        internal bool ProcessClosingEvent { get; set; } = true;

        public LoginWindow()
        {
            InitializeComponent();
        }

        private void LoginWindow_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The dynamic access throws at runtime if the data context has no
            // HardwareDependentVisibility. DragMove needs the left button held down, which the
            // last check ensures.
            if (this.DataContext != null && ((dynamic)this.DataContext).HardwareDependentVisibility == Visibility.Visible && e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // PasswordBox.Password can't be data-bound, so each change is pushed into the view
            // model's Password through dynamic.
            if (this.DataContext != null)
            {
                ((dynamic)this.DataContext).Password = ((PasswordBox)sender).Password;
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void LoginWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The "as" cast means a missing or different data context simply skips the command.
            if (ProcessClosingEvent)
                (this.DataContext as LoginViewModel)?.CloseApplicationCommand.Execute(this);
        }
    }
}
