/*
 * Pairs a password with the command it was submitted for.
 */
namespace Console_Administrator_Tool.ViewModel.Messages
{
    internal class SubmitPasswordMessage
    {
        public CommandType Command { get; set; }

        public string Password { get; set; }
    }
}
