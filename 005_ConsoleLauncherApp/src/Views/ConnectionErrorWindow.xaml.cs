/*
 * Code-behind for the connection error window, with the same drag rule and closing behaviour as
 * the sign-in window. Closing runs a ConnectionErrorViewModel's close-application command unless
 * ProcessClosingEvent is false.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Console_Launcher_App.ViewModel;

namespace Console_Launcher_App.Views
{
    /// <summary>
    /// Interaction logic for ConnectionErrorWindow.xaml
    /// </summary>
    public partial class ConnectionErrorWindow : Window
    {
        /// <summary>
        /// Defaults to true; clearing it lets the window close without asking the view model to
        /// close the application.
        /// </summary>
        internal bool ProcessClosingEvent { get; set; } = true;
        public ConnectionErrorWindow()
        {
            InitializeComponent();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Drags only when the dynamic HardwareDependentVisibility is Visible and the left
            // button is pressed, which DragMove requires.
            if (this.DataContext != null && ((dynamic)this.DataContext).HardwareDependentVisibility == Visibility.Visible && e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ConnectionErrorWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Skipped silently if the data context is not a ConnectionErrorViewModel.
            if (ProcessClosingEvent)
                (this.DataContext as ConnectionErrorViewModel)?.CloseApplicationCommand.Execute(this);
        }
    }
}
