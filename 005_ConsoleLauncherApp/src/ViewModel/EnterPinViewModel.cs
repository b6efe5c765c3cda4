/*
 * Backs a PIN keypad without holding the PIN itself. Digit and backspace presses are sent as
 * DigitKeyPressedMessage and BackspacePressedMessage over the default messenger, and recipients of
 * those messages update whatever PIN they keep. The close command closes only the window passed as
 * its parameter.
 */
namespace Console_Launcher_App.ViewModel
{
    using System.Windows;
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;
    using GalaSoft.MvvmLight.Messaging;
    using Console_Launcher_App.ViewModel.Messages;
  
    public class EnterPinViewModel : ViewModelBase
    {
        public EnterPinViewModel()
        {
            // Initialize commands
            this.BackspaceButtonPressCommand = new RelayCommand(
                this.OnBackspaceButtonPressed);

            this.DigitButtonPressCommand = new RelayCommand<string>(
                this.OnDigitButtonPressed);

            this.CloseWindowCommand = new RelayCommand<Window>(
                this.CloseWindow);
        }

        private void OnDigitButtonPressed(string digit)
        {
            // The digit arrives as the button's command parameter string and is forwarded
            // unchanged.
            Messenger.Default.Send(new DigitKeyPressedMessage(digit));
        }

        private void OnBackspaceButtonPressed()
        {
            Messenger.Default.Send(new BackspacePressedMessage());
        }

        private void CloseWindow(Window window)
        {
            // A null parameter is ignored, so running the command without a window does nothing.
            if (window != null)
            {
                window.Close();
            }
        }

        #region Commands

        public RelayCommand BackspaceButtonPressCommand { get; private set; }

        public RelayCommand<string> DigitButtonPressCommand { get; private set; }

        public RelayCommand<Window> CloseWindowCommand { get; private set; }

        #endregion
    }
}
