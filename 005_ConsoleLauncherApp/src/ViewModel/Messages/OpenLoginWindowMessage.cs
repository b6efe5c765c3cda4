/*
 * Empty internal Messenger message. MainViewModel responds by closing design selection and
 * reopening login.
 */
namespace Console_Launcher_App.ViewModel.Messages
{
    class OpenLoginWindowMessage
    {
        public OpenLoginWindowMessage()
        {
        }
    }
}
