/*
 * Code-behind for the main window; its constructor only loads the window's XAML markup.
 */
namespace Console_Launcher_App.Views
{
    using System.Windows;

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        public MainWindow()
        {
            this.InitializeComponent();
        }
    }
}
