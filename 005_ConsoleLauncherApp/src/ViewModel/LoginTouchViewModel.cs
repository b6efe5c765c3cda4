/*
 * Backs the role, user and PIN sign-in screen. The constructor fills the role list from the
 * launcher configuration, selects the first role and asks the client service for that role's
 * users. The service answers through UserListReceived, which replaces the user list and selects
 * its first entry; RoleListReceived can replace the roles later. The PIN has three sources that
 * all write the PIN property: digit and backspace messages from the on-screen keypad on the
 * default messenger, and key-down events from the hardware keypad. Login, options and close only
 * pass the current values on to the client service or the messenger.
 */
using Console_Launcher_App.Converters;
using Console_Launcher_App.Models;
using Console_Launcher_App.Services;
using Console_Launcher_App.ViewModel.Messages;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Views;
using NLog;
using Cyvavex.CAS.Common;
using Cyvavex.CAS.Common.Messages.Client.Model;
using Cyvavex.CAS.Common.Utilities.Definitions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Console_Launcher_App.ViewModel
{
    public class LoginTouchViewModel : ViewModelBase
    {
        private readonly LauncherConfigurationModel _launcherSettings;
        private readonly AccountModel _account;
        private readonly IConsoleLauncherClientService _clientService;
        private readonly IWindowService _windowService;
        private ILogger logger;

        private bool _isError;
        private string _errorMessage;
        private string _consoleVersion;
        private Visibility _hardwareDependentVisibility;
        private bool _isConnectedToAtlas;

        private ObservableCollection<String> _roles;
        private String _selectedRole;
        private ObservableCollection<string> _users;
        private String _selectedUser;
        private string _pin;

        /// <summary>
        /// Checked only by OnPinDigitPressed, so it bounds on-screen digit entry.
        /// </summary>
        private const int MaxPinLength = 64;

        public LoginTouchViewModel(
            LauncherConfigurationModel settings,
            AccountModel accountModel,
            IConsoleLauncherClientService client, IWindowService windowService)
        {
            // Set first, because the error flag and text chosen further down depend on it.
            IsConnectedToAtlas = settings.ConnectedToCMSAtlas;
            _selectedRole = null;
            _selectedUser = null;
            _pin = String.Empty;

            _launcherSettings = settings;
            _account = accountModel;
            _clientService = client;
            _windowService = windowService;
            ConsoleVersion = "v" + settings.CSoftVersion;
            _hardwareDependentVisibility = HardwareDeviceToVisibilityConverter.Convert(settings.HardwareDeviceType);

            // Any NotificationMessage on the default messenger is treated as an error and shown,
            // whatever its sender.
            Messenger.Default.Register<NotificationMessage>(this, (message) => OnErrorMessage(message));
            Messenger.Default.Register<DigitKeyPressedMessage>(this, digit => OnPinDigitPressed(digit));
            Messenger.Default.Register<BackspacePressedMessage>(this, (message) => OnPinBackspacePressed());

            // The service events are hooked before the user request at the end of the constructor,
            // so a UserListReceived raised for that request is not missed.
            _clientService.RoleListReceived += OnRoleListChanged;
            _clientService.UserListReceived += OnUserListChanged;
            _clientService.HardwareKeyEventReceived += OnHardwareKeyPressed;

            logger = LogManager.GetCurrentClassLogger();
            CloseApplicationCommand = new RelayCommand<Window>(CloseApplication);
            LoginButtonPressCommand = new RelayCommand(OnLoginButtonPressed);
            OptionsButtonPressCommand = new RelayCommand(OnOptionsButtonPressed);
            OpenPinWindowButtonPressCommand = new RelayCommand(OnOpenPinWindowButtonPressed);
            RoleSelectionChangedCommand = new RelayCommand<String>(OnRoleSelectionChanged);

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

            // Roles come from the configuration first; a later RoleListReceived replaces the whole
            // collection.
            Roles = new ObservableCollection<string>(_launcherSettings.CMSLaunchSettings.RoleAndPIN.RoleList);
            if (Roles.Count > 0)
            {
                SelectedRole = Roles[0];
                // Setting SelectedRole alone sends no request, so the first role's users are
                // requested explicitly here. With an empty role list no request is made and Users
                // stays null.
                OnRoleSelectionChanged(SelectedRole);
            }
        }

        private void OnHardwareKeyPressed(object sender, HardwareKeyEventArgs e)
        {
            // Only DOWN events count, so one press and its release change the PIN once.
            if (e.State == HardwareKeyEventArgs.KeyState.Down) { PIN = OnKeyPressed(e.Key, PIN); }
        }

        //method to handle key pressed from hardware keypad.  Not all keys are valid here.
        private String OnKeyPressed(String keyString, String text)
        {
            // Maps one hardware key onto the PIN text: "#" deletes the last character, "." clears
            // everything, and any other key string is appended. With "12", "#" gives "1", "."
            // gives "" and "3" gives "123". On empty text both "#" and "." return the empty
            // string.
            String textString = String.Empty;
            if (keyString == "#")
            {
                if (text.Length > 0) { textString = text.Remove(text.Length - 1); }
            }
            else if (keyString == ".")
            {
                if (text.Length > 0) { textString = String.Empty; }
            }
            else { textString = text + keyString; }

            return textString;
        }

        private void OnPinDigitPressed(DigitKeyPressedMessage digitPressedMessage)
        {
            //don't send keypress if we're at 64 numbers in the pin
            if (PIN.Length < MaxPinLength)
            {
                // With 63 characters one more digit is still added; at 64 the press is dropped.
                PIN += digitPressedMessage.Digit;
            }
        }

        private void OnPinBackspacePressed()
        {
            // Reads the backing field but assigns through PIN, so the view is notified. On an
            // empty PIN the press does nothing.
            if (PIN.Length > 0) { PIN = _pin.Remove(_pin.Length - 1, 1); }
        }

        private void OnOpenPinWindowButtonPressed()
        {
            // A new EnterPinViewModel is created for each press and handed to the window service
            // to show.
            var vm = new EnterPinViewModel();
            _windowService.OpenPinWindow(vm);
        }
       
        private void OnRoleSelectionChanged(String selectedRole)
        {
            // A null or empty role sends no request, so the user list keeps its current content.
            if (selectedRole != null && selectedRole.Length > 0) { _clientService.GetUsersByRoleRequest(selectedRole); }
        }

        private void OnUserListChanged(object sender, UserListEventArgs e)
        {
            // The whole collection is replaced rather than edited, raising a single change for
            // Users.
            Users = new ObservableCollection<string>(e.Users);
            if (Users.Count > 0) 
            { 
                SelectedUser = Users[0]; 
            }
            else
            {
                // The setter ignores null, so the previous role's user is cleared here
                _selectedUser = null;
                this.RaisePropertyChanged(nameof(SelectedUser));
            }
        }

        private void OnRoleListChanged(object sender, RoleListEventArgs e)
        {
            // Only the list changes; SelectedRole and the users requested for it stay as they
            // were.
            Roles = new ObservableCollection<string>(e.Roles);
        }

        private void OnErrorMessage(NotificationMessage message)
        {
            ErrorMessage = message.Notification;
            // The text is set before the flag, so it is in place when the error turns on.
            IsError = true;
        }

        private void OnLoginButtonPressed()
        {
            // Sends the selected user and the PIN exactly as they stand; no check is made here.
            _clientService.SendLoginRequest(SelectedUser, PIN);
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

        public ObservableCollection<String> Roles
        {
            get => _roles;
            set
            {
                _roles = value;
                this.RaisePropertyChanged(nameof(Roles));
            }
        }

        public String SelectedRole
        {
            get => _selectedRole;
            set
            {
                // Null assignments are ignored, so once set, the role is never cleared through
                // this property.
                if (value != null)
                {
                    _selectedRole = value;
                    this.RaisePropertyChanged(nameof(SelectedRole));
                }
            }
        }

        public ObservableCollection<String> Users
        {
            get => _users;
            set
            {
                _users = value;
                this.RaisePropertyChanged(nameof(Users));
            }
        }

        public String SelectedUser
        {
            get => _selectedUser;
            set
            {
                // As with SelectedRole, null is ignored; OnUserListChanged clears the selection
                // itself for an empty user list.
                if (value != null)
                {
                    _selectedUser = value;
                    this.RaisePropertyChanged(nameof(SelectedUser));
                }
            }
        }

        public String PIN
        {
            get => _pin;
            set
            {
                // Every PIN change, from any of the three input paths, raises PropertyChanged so
                // the view follows.
                _pin = value;
                this.RaisePropertyChanged(nameof(PIN));
            }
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
        public RelayCommand OpenPinWindowButtonPressCommand { get; private set; }
        public RelayCommand<String> RoleSelectionChangedCommand { get; private set; }
    }
}
