/*
 * Holds the state of the connection error splash window: the error text, a busy flag and a
 * visibility derived from the hardware device type, each raising property change notifications so
 * bound views update. Closing goes through CloseApplicationCommand. That command closes nothing
 * itself; it sends a CloseApplicationMessage carrying the window over the default messenger, and
 * the message's recipients act on it.
 */
namespace Console_Launcher_App.ViewModel
{
    using System.Windows;
    using Console_Launcher_App.Converters;
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;
    using GalaSoft.MvvmLight.Messaging;
    using Cyvavex.CAS.Common.Utilities.Definitions;
    using Console_Launcher_App.ViewModel.Messages;

    public class ConnectionErrorViewModel : ViewModelBase
    {
        private readonly HardwareDeviceType _deviceType;

        private string _errorMessage;

        private bool _isBusy;

        private Visibility _hardwareDependentVisibility;

        public ConnectionErrorViewModel(HardwareDeviceType deviceType, string errorMessage)
        {
            this._deviceType = deviceType;
            this.ErrorMessage = errorMessage;
            // IsBusy starts true, and nothing in this class sets it back to false.
            this.IsBusy = true;

            // Initialize commands
            this.CloseApplicationCommand = new RelayCommand<Window>(
                this.CloseApplication);

            // The visibility is computed once from the device type. Assigning the field directly
            // raises no notification, since no view can be bound yet.
            this._hardwareDependentVisibility = HardwareDeviceToVisibilityConverter.Convert(this._deviceType);
        }

        public string ErrorMessage
        {
            get
            {
                return this._errorMessage;
            }

            set
            {
                this._errorMessage = value;
                this.RaisePropertyChanged("ErrorMessage");
            }
        }

        public bool IsBusy
        {
            get
            {
                return this._isBusy;
            }

            set
            {
                this._isBusy = value;
                this.RaisePropertyChanged("IsBusy");
            }
        }

        public Visibility HardwareDependentVisibility
        {
            get
            {
                return this._hardwareDependentVisibility;
            }

            set
            {
                this._hardwareDependentVisibility = value;
                this.RaisePropertyChanged("HardwareDependentVisibility");
            }
        }

        /// <summary>
        /// The window comes from the command parameter; SpalshScreen passes itself when it closes.
        /// </summary>
        private void CloseApplication(Window window)
        {
            Messenger.Default.Send(new CloseApplicationMessage(window));
        }

        public RelayCommand<Window> CloseApplicationCommand { get; private set; }

    }
}
