/*
 * Messenger message that makes MainViewModel stop the client and shut down. It carries the closing
 * window.
 */
using System.Windows;

namespace Console_Launcher_App.ViewModel.Messages
{
    public class CloseApplicationMessage
    {
        public CloseApplicationMessage(Window window)
        {
            ClosingWindow = window;
        }

        public Window ClosingWindow { get; set; }
    }
}
