/*
 * Code-behind for the design picker. On load it selects and focuses the first list entry, and it
 * lets the window be dragged only while the view model reports hardware-dependent elements as
 * visible. A browsed file becomes a design entry that is handed to the view model and launched at
 * once. Closing the window, by its button or any other way, runs the view model's
 * close-application command unless ProcessClosingEvent has been cleared.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using Console_Launcher_App.ViewModel;

namespace Console_Launcher_App.Views
{
    /// <summary>
    /// Interaction logic for DesignSelectionWindow.xaml
    /// </summary>
    public partial class DesignSelectionWindow : Window
    {
        #region ATTRIBUTES
        /// <summary>
        /// Defaults to true; set it to false before closing so the window can close without
        /// executing the close-application command.
        /// </summary>
        internal bool ProcessClosingEvent { get; set; } = true;
        #endregion
        public DesignSelectionWindow()
        {
            InitializeComponent();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DataContext is read dynamically, so any view model exposing
            // HardwareDependentVisibility works here; dragging is allowed only while that value is
            // Visible.
            if (DataContext != null && (DataContext as dynamic).HardwareDependentVisibility == Visibility.Visible)
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    DragMove();
                }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            designList.SelectedIndex = 0;
            // The container can be null if the list has not generated it yet, and in that case
            // focus is simply not moved.
            ListBoxItem listBoxItem = designList.ItemContainerGenerator.ContainerFromIndex(designList.SelectedIndex) as ListBoxItem;
            if (listBoxItem != null)
                listBoxItem.Focus();
        }

        private void Browse_Click(object sender, RoutedEventArgs e)
        {
            using var dialog = new Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog() { EnsureFileExists = true };
            dialog.Filters.Add(new Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogFilter("C-Soft Designer Files", "*.veg, *.tda"));
            dialog.Filters.Add(new Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogFilter("C-Soft Design", "*.veg"));
            dialog.Filters.Add(new Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogFilter("Cyvavex Design Archive", "*.tda"));

            if (dialog.ShowDialog() == Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult.Ok)
            {
                var vm = this.DataContext as DesignSelectionViewModel;
                if (vm != null)
                {
                    // For example, C:\Shows\Main.veg gives DesignName "Main", the full path as
                    // FileName, and the file's last write time formatted with the current culture
                    // as Timestamp.
                    var designEntry = new Cyvavex.CAS.Common.Messages.Common.DesignResponseEntry()
                    {
                        DesignName = System.IO.Path.GetFileNameWithoutExtension(dialog.FileName),
                        FileName = dialog.FileName,
                        Timestamp = System.IO.File.GetLastWriteTime(dialog.FileName).ToString()
                    };
                    vm.SelectedDesignFile = designEntry;
                    // The launch command runs right after the browsed file is assigned, with no
                    // further confirmation.
                    vm.LaunchButtonPressCommand.Execute(null);
                }
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void designSelectionWindow_Closing(object sender, CancelEventArgs e)
        {
            if (this.ProcessClosingEvent)
                (this.DataContext as DesignSelectionViewModel)?.CloseApplicationCommand.Execute(this);
        }
    }
}
