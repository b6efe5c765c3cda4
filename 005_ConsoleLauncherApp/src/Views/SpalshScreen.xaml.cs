/*
 * Code-behind for the connection error splash window. It lets the user drag the window while the
 * bound view model's HardwareDependentVisibility is Visible. Closing the window, including through
 * its close button, runs the bound ConnectionErrorViewModel's close-application command unless
 * ProcessClosingEvent has been set to false.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Console_Launcher_App.ViewModel;
using Microsoft.CSharp.RuntimeBinder;

namespace Console_Launcher_App.Views
{
    /// <summary>
    ///     Interaction logic for SplashWindow.xaml
    /// </summary>
    public partial class SpalshScreen
    {
        /// <summary>
        /// When false, closing the window skips the close-application command, so no
        /// CloseApplicationMessage is sent.
        /// </summary>
        internal bool ProcessClosingEvent { get; set; } = true;

        public SpalshScreen()
        {
            InitializeComponent();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DataContext is read through dynamic binding, so it must expose
            // HardwareDependentVisibility; DragMove requires the left button to be held down,
            // hence that check.
            if (DataContext != null && ((dynamic) DataContext).HardwareDependentVisibility == Visibility.Visible &&
                e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void SplashWindow_Closing(object sender, CancelEventArgs e)
        {
            // The window passes itself as the command parameter, so the message names this window.
            if (ProcessClosingEvent)
            {
                (DataContext as ConnectionErrorViewModel)?.CloseApplicationCommand.Execute(this);
            }
        }
    }
}
