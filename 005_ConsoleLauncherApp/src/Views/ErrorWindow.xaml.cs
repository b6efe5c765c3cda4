/*
 * Code-behind for the error window, which works like the design picker. It can be dragged only
 * while the bound view model reports HardwareDependentVisibility as Visible. Closing it runs the
 * ErrorViewModel's close-application command unless ProcessClosingEvent is false.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace Console_Launcher_App.Views
{
    /// <summary>
    /// Interaction logic for ErrorWindow.xaml
    /// </summary>
    public partial class ErrorWindow : Window
    {
        #region ATTRIBUTES
        internal bool ProcessClosingEvent { get; set; } = true;
        #endregion

        public ErrorWindow()
        {
            InitializeComponent();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (DataContext != null && (DataContext as dynamic).HardwareDependentVisibility == Visibility.Visible)
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    DragMove();
                }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // Close raises Closing, so this button also triggers the close-application command in
            // the Closing handler.
            this.Close();
        }

        private void ErrorWindow_Closing(object sender, CancelEventArgs e)
        {
            if (this.ProcessClosingEvent)
                (this.DataContext as ViewModel.ErrorViewModel)?.CloseApplicationCommand.Execute(this);
        }


    }
}
