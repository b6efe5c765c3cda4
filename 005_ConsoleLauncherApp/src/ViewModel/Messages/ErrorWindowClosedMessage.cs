/*
 * Empty Messenger message. MainViewModel responds by resuming the configured login step.
 */
namespace Console_Launcher_App.ViewModel.Messages
{
    public class ErrorWindowClosedMessage
    {
        public ErrorWindowClosedMessage()
        {
        }
    }
}
