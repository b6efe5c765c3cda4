/*
 * Backs the name-and-password sign-in screen. The constructor records whether the central server
 * was reachable and shows a failover warning if it was not; after that, any NotificationMessage on
 * the default messenger replaces the error text. Pressing login requires a non-empty user name,
 * stores it as the active account and sends it with the password to the client service. The
 * options and close buttons only forward a request or a message.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using NLog;
using Console_Launcher_App.Converters;
using Console_Launcher_App.Models;
using Console_Launcher_App.Services;
using Console_Launcher_App.ViewModel.Messages;
using Cyvavex.CAS.Common.Messages.Client.Model;
using Cyvavex.CAS.Common.Utilities.Definitions;
using System;
using System.Windows;

namespace Console_Launcher_App.ViewModel
{
    public class LoginViewModel : ViewModelBase
    {
        private readonly LauncherConfigurationModel _launcherSettings;
        private readonly AccountModel _account;
        private readonly IConsoleLauncherClientService _clientService;

        private ILogger logger;

        private bool _isConnectedToAtlas;
        private string _username;
        private bool _isError;
        private string _errorMessage;
        private string _consoleVersion;
        private Visibility _hardwareDependentVisibility;

        public LoginViewModel(LauncherConfigurationModel settings, AccountModel accountModel, IConsoleLauncherClientService client)
        {
            // Read from the settings once; nothing here updates it later.
            IsConnectedToAtlas = settings.ConnectedToCMSAtlas;
            _launcherSettings = settings;
            _account = accountModel;
            _clientService = client;

            ConsoleVersion = "v" + settings.CSoftVersion;
            _hardwareDependentVisibility = HardwareDeviceToVisibilityConverter.Convert(settings.HardwareDeviceType);

            // Any NotificationMessage on the default messenger is treated as an error and shown,
            // whatever its sender.
            Messenger.Default.Register<NotificationMessage>(this, (message) => OnErrorMessage(message));

            logger = LogManager.GetCurrentClassLogger();
            CloseApplicationCommand = new RelayCommand<Window>(CloseApplication);
            LoginButtonPressCommand = new RelayCommand(OnLoginButtonPressed);
            OptionsButtonPressCommand = new RelayCommand(OnOptionsButtonPressed);

            // Each branch sets both the flag and the text, so they start out matching the
            // connection state.
            if (IsConnectedToAtlas)
            {
                IsError = false;
                ErrorMessage = String.Empty;
            }
            else
            {
                IsError = true;
                ErrorMessage = "Unable to connect to CMS. Executing failover behavior...";
            }
        }

        private void OnErrorMessage(NotificationMessage message)
        {
            ErrorMessage = message.Notification;
            IsError = true;
        }

        private void OnLoginButtonPressed()
        {
            // Null and empty names are rejected, but a name made only of spaces passes.
            if (!String.IsNullOrEmpty(Username))
            {
                // The active account is recorded before the request is sent, so it is set whatever
                // the outcome of the login.
                _account.ActiveAccount = Username;
                // The password is sent as the view last set it, which is null if it was never
                // assigned.
                _clientService.SendLoginRequest(Username, Password);
            }
            else
            {
                // The text is set before IsError so it is in place when the error shows.
                ErrorMessage = "Error:  A user name is required";
                IsError = true;
            }
        }

        private void OnOptionsButtonPressed()
        {
            _clientService.SendStartConsoleConfigurationRequest();
        }

        private void CloseApplication(Window window)
        {
            // The window from the command parameter is passed on so the receiver can close it.
            Messenger.Default.Send<CloseApplicationMessage>(new CloseApplicationMessage(window));
        }

        public string Username
        {
            // The getter is private, so the view can write the name, but bindings cannot read it
            // back.
            private get => _username;
            set
            {
                _username = value;
                this.RaisePropertyChanged(nameof(Username));
            }
        }

        /// <summary>
        /// The getter is private and there is no change notification; the value is only read when
        /// login is pressed.
        /// </summary>
        public string Password
        {
            private get;
            set;
        }

        public bool IsError
        {
            get => _isError;
            set
            {
                _isError = value;
                this.RaisePropertyChanged(nameof(IsError));
            }
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                _errorMessage = value;
                this.RaisePropertyChanged(nameof(ErrorMessage));
            }
        }

        public bool IsConnectedToAtlas
        {
            get => _isConnectedToAtlas;
            set
            {
                _isConnectedToAtlas = value;
                this.RaisePropertyChanged(nameof(IsConnectedToAtlas));
            }
        }

        public string ConsoleVersion
        {
            get => _consoleVersion;
            set
            {
                _consoleVersion = value;
                this.RaisePropertyChanged(nameof(ConsoleVersion));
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

        public RelayCommand<Window> CloseApplicationCommand { get; private set; }
        public RelayCommand LoginButtonPressCommand { get; private set; }
        public RelayCommand OptionsButtonPressCommand { get; private set; }
    }
}
