/*
 * Code-behind for the touch login window. It keeps typed PIN input to digits, copies every change
 * of the box's text into the view model's PIN property, and scrolls the box to its end after
 * binding updates. Dragging is allowed while the view model's HardwareDependentVisibility is
 * Visible. Closing runs the LoginTouchViewModel's close-application command unless
 * ProcessClosingEvent is false.
 */
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Console_Launcher_App.ViewModel;
using Microsoft.CSharp.RuntimeBinder;

namespace Console_Launcher_App.Views
{
    /// <summary>
    ///     Interaction logic for LoginWindow.xaml
    /// </summary>
    public partial class LoginTouchWindow
    {
        internal bool ProcessClosingEvent { get; set; } = true;
        public LoginTouchWindow()
        {
            InitializeComponent();
        }

        private void LoginWindow_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (DataContext != null && ((dynamic) DataContext).HardwareDependentVisibility == Visibility.Visible && e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // The pattern matches any non-digit, so marking the event handled drops that input:
            // "7" passes, while "a" or "4a" is rejected whole.
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);

        }
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The text is pushed through dynamic binding, so the DataContext must expose a
            // settable PIN property that accepts a string.
            if (this.DataContext != null)
            {
                ((dynamic) this.DataContext).PIN = ((TextBox) sender).Text;
            }
        }
        private void TextBox_TargetUpdated(object sender, DataTransferEventArgs e)
        {
            (sender as TextBox).ScrollToHorizontalOffset(double.MaxValue);
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void LoginWindow_Closing(object sender, CancelEventArgs e)
        {
            // The window passes itself as the parameter, so the message names this window.
            if (ProcessClosingEvent)
            {
                (DataContext as LoginTouchViewModel)?.CloseApplicationCommand.Execute(this);
            }
        }
    }
}
