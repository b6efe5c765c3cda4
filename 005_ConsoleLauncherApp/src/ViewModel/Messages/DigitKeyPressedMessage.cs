/*
 * Messenger message carrying one pressed digit key as a string.
 */
namespace Console_Launcher_App.ViewModel.Messages
{
    public class DigitKeyPressedMessage
    {
        public DigitKeyPressedMessage(string digit)
        {
            Digit = digit;
        }

        public string Digit { get; set; }
    }
}
