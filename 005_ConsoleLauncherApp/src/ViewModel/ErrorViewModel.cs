/*
 * Backs an error dialog: the constructor takes the launcher settings and the message to show,
 * builds the title from the configured software version, and picks the button caption and a
 * visibility from the hardware device type. The dialog's buttons do no work here. They only post
 * messages on the default MVVM Light messenger: an ErrorWindowClosedMessage for the OK/Retry
 * button, and a CloseApplicationMessage carrying the window for the close button. Whoever has
 * registered for those messages decides what happens next.
 */
using Console_Launcher_App.Converters;
using Console_Launcher_App.ViewModel.Messages;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using NLog;
using Cyvavex.CAS.Common.Messages.Client.Model;
using Cyvavex.CAS.Common.Utilities.Definitions;
using System;
using System.Linq;
using System.Text;
using System.Windows;

namespace Console_Launcher_App.ViewModel
{
    public class ErrorViewModel : ViewModelBase
    {
        // PRIVATE MEMBERS
        private readonly LauncherConfigurationModel _launcherSettings;

        private string _errorMessage;
        private string _titlebarText;
        private string _buttonText;
        private Visibility _hardwareDependentVisibility;

        public ErrorViewModel(LauncherConfigurationModel settings, string errorMessage)
        {
            _launcherSettings = settings;
            ErrorMessage = errorMessage;

            // Commands
            CloseApplicationCommand = new RelayCommand<Window>(CloseApplication);
            // Neither RelayCommand is given a canExecute check, so both commands can always run.
            ErrorWindowOkCommand = new RelayCommand(OnOk);

            // Determine titlebar text:  Software version retrieved from configuration models.
            this.TitlebarText = "Console v" + settings.CSoftVersion;
            // Written to the backing field directly, so no PropertyChanged is raised for it during
            // construction.
            _hardwareDependentVisibility = HardwareDeviceToVisibilityConverter.Convert(settings.HardwareDeviceType);

            // Determine button text
            switch (_launcherSettings.HardwareDeviceType)
            {
                // Only DL_PLUS gets "OK"; DR_LOW, DS_HIGH and any other device type fall through
                // to "Retry".
                case HardwareDeviceType.DL_PLUS:
                    ButtonText = "OK";
                    break;

                case HardwareDeviceType.DR_LOW:
                case HardwareDeviceType.DS_HIGH:
                default:
                    ButtonText = "Retry";
                    break;
            }
        }

        private void OnOk()
        {
            // The same message is sent whether the caption reads OK or Retry, so the receiver
            // alone decides what closing the dialog leads to.
            Messenger.Default.Send<ErrorWindowClosedMessage>(new ErrorWindowClosedMessage());
        }

        // ERROR MESSAGE BOX PROPERTIES
        public String ErrorMessage
        {
            get => _errorMessage;
            set
            {
                _errorMessage = value;
                this.RaisePropertyChanged(nameof(ErrorMessage));
            }
        }

        public String TitlebarText
        {
            get => _titlebarText;
            set
            {
                _titlebarText = value;
                this.RaisePropertyChanged(nameof(TitlebarText));
            }
        }

        public String ButtonText
        {
            get => _buttonText;
            set
            {
                _buttonText = value;
                this.RaisePropertyChanged(nameof(ButtonText));
            }
        }

        public Visibility HardwareDependentVisibility
        {
            get => _hardwareDependentVisibility;
            set
            {
                _hardwareDependentVisibility = value;
                this.RaisePropertyChanged(nameof(HardwareDependentVisibility));
            }
        }

        // COMMANDS
        private void CloseApplication(Window window)
        {
            // The window arrives as the command parameter and is passed on, so the receiver knows
            // which window to close.
            Messenger.Default.Send<CloseApplicationMessage>(new CloseApplicationMessage(window));
        }

        public RelayCommand<Window> CloseApplicationCommand { get; private set; }
        public RelayCommand ErrorWindowOkCommand { get; private set; }
    }
}
