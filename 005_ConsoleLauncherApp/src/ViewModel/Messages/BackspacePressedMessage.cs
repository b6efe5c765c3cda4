/*
 * Empty Messenger message signalling that backspace was pressed; it carries no data.
 */
namespace Console_Launcher_App.ViewModel.Messages
{
    public class BackspacePressedMessage
    {
        public BackspacePressedMessage()
        {
        }
    }
}
