/*
 * Drives the launcher's window flow from events raised by the client service. The constructor
 * subscribes to the client's events and to Messenger messages, then shows a splash screen.
 * Connection changes swap between the splash screen and the connection error window. Received
 * settings are kept in _settings and pick the login path: an automatic request, a manual window or
 * a touch window. Login and design-list replies then lead to design selection or an error window,
 * and a successful design response shuts the launcher down. _settings and _account are shared by
 * all handlers and passed to the child view models, so handlers that read _settings need settings
 * to have arrived first.
 */
using System;
using System.Linq;
using System.Windows;
using Console_Launcher_App.Services;
using GalaSoft.MvvmLight;
using Cyvavex.CAS.Common.Messages.Client.Model;
using GalaSoft.MvvmLight.Messaging;
using System.Collections.Generic;
using Console_Launcher_App.ViewModel;
using Console_Launcher_App.ViewModel.Messages;
using Cyvavex.CAS.Common.Messages.Client;
using Cyvavex.CAS.Common.Messages.Common;
using Cyvavex.CAS.Common.Utilities.Definitions;
using System.Timers;
using System.IO;
using Console_Launcher_App.Models;

namespace Console_Launcher_App.ViewModel
{
    public class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Null until the first LauncherSettingsReceived event. The handlers that switch on its
        /// login option or read its flags depend on it being set.
        /// </summary>
        private LauncherConfigurationModel _settings;
        /// <summary>
        /// The same instance is passed to every login and design-selection view model created here,
        /// so they see the roles and edit flag written by the login response.
        /// </summary>
        private AccountModel _account;
        private readonly IConsoleLauncherClientService _casClient;
        private readonly IWindowService _windowService;
        /// <summary>
        /// Static, so it is shared across instances. It is set to null only when settings arrive,
        /// not when it fires.
        /// </summary>
        private static Timer _connectionTimer;
        /// <summary>
        /// Last known CMS connection state. New state updates are compared against it to detect a
        /// reconnect.
        /// </summary>
        private bool _isConnectedToAtlas;
        private readonly NLog.ILogger logger;

        /// <summary>
        /// Initializes a new instance of the MainViewModel class.
        /// </summary>
        /// 
        public MainViewModel(IConsoleLauncherClientService clientService, IWindowService window)
        {
            _account = new AccountModel();
            _casClient = clientService;
            // Every reply from the client arrives through these seven events, and the handlers
            // below form the launcher's flow.
            _casClient.ClientConnectionStateChanged += CasClient_ClientConnectionStateChanged;
            _casClient.ConnectionStateUpdateReceived += CasClient_ConnectionStateUpdateReceived;
            _casClient.LauncherSettingsReceived += CasClient_LauncherSettingsReceived;
            _casClient.LoginResponseReceived += CasClient_LoginResponseReceived;
            _casClient.DesignListReceived += CasClient_DesignListReceived;
            _casClient.DesignResponseReceived += CasClient_DesignResponseReceived;
            _casClient.UpdatedConfigurationNotificationReceived += CasClient_UpdatedConfigurationNotificationReceived;

            _windowService = window;

            _isConnectedToAtlas = false;
            logger = NLog.LogManager.GetCurrentClassLogger();
            
            // Messages from child windows: close the application, resume the login step after an
            // error window closes, and return to login from design selection.
            Messenger.Default.Register<CloseApplicationMessage>(this, action => CloseApplication(action));
            Messenger.Default.Register<ErrorWindowClosedMessage>(this, action => OnErrorWindowsClosed(action));
            Messenger.Default.Register<OpenLoginWindowMessage>(this, action => OnOpenLoginWindowMessage(action));

            // The splash screen stays up until the first connection change closes it or replaces
            // it with the connection error window, or until the startup wait ends with no settings.
            var viewModel = new ConnectionErrorViewModel(HardwareDeviceType.Tipro, "");
            _windowService.OpenSplashScreenWindow(viewModel);
            SetConnectionTimer();
        }

        private void CasClient_ClientConnectionStateChanged(object sender, ClientConnectionStateChangedEventArgs e)
        {
            
            // On connect, close whichever placeholder is showing: the splash screen on first
            // start, otherwise the connection error window left by an earlier drop.
            if (e.IsConnected)
            {
                // Window calls go through the application dispatcher so that they run on the UI
                // thread.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (_windowService.IsSplashScreenWindowOpen())
                    {
                        _windowService.CloseSplashScreenWindow();
                    }
                    else
                    {
                        _windowService.CloseConnectionErrorWindow();
                    }
                });
            }
            else
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // Every open window is closed first, so the connection error window is the
                    // only one left, whatever step the user was at.
                    _windowService.CloseAllWindows();
                    ShowConnectionErrorWindow("Cannot connect to the Cyvavex Console Administrative Service!\r\n" +
                                              "Please contact your system administrator.");
                });
            }
        }

        private void SetConnectionTimer()
        {
            // 3000 ms and one-shot, because AutoReset is false. If settings have not arrived by
            // then, the connection error window is shown.
            _connectionTimer = new Timer(3000);
            _connectionTimer.Elapsed += OnConnectionTimerExpired;
            _connectionTimer.AutoReset = false;
            _connectionTimer.Enabled = true;
        }

        private void OnConnectionTimerExpired(object sender, ElapsedEventArgs e)
        {
            _connectionTimer?.Dispose();
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so the window is opened
            // through the dispatcher.
            Application.Current.Dispatcher.Invoke(
                () => ShowConnectionErrorWindow("Cannot connect to the Cyvavex Console Administrative Service!\r\n" +
                                                "Please contact your system administrator."));
        }

        private void CloseApplication(CloseApplicationMessage action)
        {
            ShutDownApplication();
        }

        private void ShutDownApplication()
        {
            // The client is stopped before the WPF application exits with code 0.
            _casClient?.Stop();
            logger.Info("Closing application...");
            Application.Current.Shutdown(0);
        }

        /// <summary>
        /// Resumes the login step once an error has been acknowledged. With AutoLogin the same
        /// stored credentials are sent again, so an AccessDenied error comes back after each close
        /// until the settings change. If no hardware device type is set, the launcher exits
        /// instead.
        /// </summary>
        private void OnErrorWindowsClosed(ErrorWindowClosedMessage errorWindowsClosedMessage)
        {
            // Once the error window is closed, open the login window
            if (_windowService.IsErrorWindowOpen())
            {
                _windowService.CloseErrorWindow();
            }

            // Requires _settings to have been set by CasClient_LauncherSettingsReceived.
            switch (_settings.CMSLaunchSettings.Login)
            {
                case LoginOption.None:
                    // Do nothing
                    break;
                case LoginOption.AutoLogin:

                    if (_settings.HardwareDeviceType == HardwareDeviceType.Unknown)
                    {
                        // Make the program close - autologin requires an attached piece of hardware
                        ShutDownApplication();
                    }
                    else
                    {
                        _casClient.SendLoginRequest(_settings.CMSLaunchSettings.AutoLogin.Username,
                            _settings.CMSLaunchSettings.AutoLogin.Password);
                    }
                    break;
                case LoginOption.ManualLogin:

                    if (!_windowService.IsLoginWindowOpen())
                    {
                        LoginViewModel loginViewModel = new LoginViewModel(_settings, _account, _casClient);
                        _windowService.OpenLoginWindow(loginViewModel);
                    }
                    break;

                case LoginOption.TouchLogin:
                    if (!_windowService.IsLoginTouchWindowOpen())
                    {
                        LoginTouchViewModel loginTouchViewModel = new LoginTouchViewModel(_settings, _account, _casClient,_windowService);

                        _windowService.OpenLoginTouchWindow(loginTouchViewModel);
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns from design selection to the login window. AutoLogin has no case here, so for
        /// that option only the design selection window is closed.
        /// </summary>
        private void OnOpenLoginWindowMessage(OpenLoginWindowMessage action)
        {
            if (_windowService.IsDesignSelectionWindowOpen())
            {
                _windowService.CloseDesignSelectionWindow();
            }

            switch (_settings.CMSLaunchSettings.Login)
            {
                case LoginOption.None:
                    // Do nothing
                    break;
                case LoginOption.ManualLogin:
                    // Only open a ManualLogin window if one is not already open
                    if (!_windowService.IsLoginWindowOpen())
                    {
                        LoginViewModel loginViewModel = new LoginViewModel(_settings, _account, _casClient);
                        _windowService.OpenLoginWindow(loginViewModel);
                    }
                    break;

                case LoginOption.TouchLogin:
                    // Only open a TouchLogin window if one is not already open
                    if (!_windowService.IsLoginTouchWindowOpen())
                    {
                        LoginTouchViewModel loginTouchViewModel = new LoginTouchViewModel(_settings, _account, _casClient,_windowService);

                        _windowService.OpenLoginTouchWindow(loginTouchViewModel);
                    }
                    break;
            }
        }

        /// <summary>
        /// The arrival of settings ends the startup wait, so the pending connection timer is
        /// cancelled before the new settings are acted on.
        /// </summary>
        private void CasClient_LauncherSettingsReceived(object sender, LauncherSettingsEventArgs e)
        {
            if (_connectionTimer != null)
            {
                _connectionTimer?.Stop();
                _connectionTimer?.Dispose();
                _connectionTimer = null;
            }
            _settings = e.UpdatedSettings;
            // Seeds the connection flag from the settings, so later state updates can detect a
            // change from false to true.
            _isConnectedToAtlas = _settings.ConnectedToCMSAtlas;

            // When CMS management is off, this handler does nothing. That case is handled only in
            // CasClient_DesignListReceived.
            if (_settings.ConnectToCMSAtlas && _settings.CMSLaunchSettings.Enabled) // CMS Management Enabled
            {
                if (_isConnectedToAtlas) // Connected to CMS, go based on the login option
                {
                    switch (_settings.CMSLaunchSettings.Login)
                    {
                        case LoginOption.None:
                            // Do nothing
                            break;

                        case LoginOption.AutoLogin:
                            // The account name is recorded before the request, so view models
                            // created later with _account carry the auto-login user.
                            _account.ActiveAccount = _settings.CMSLaunchSettings.AutoLogin.Username;
                            _casClient.SendLoginRequest(_settings.CMSLaunchSettings.AutoLogin.Username,
                                _settings.CMSLaunchSettings.AutoLogin.Password);

                            break;

                        case LoginOption.ManualLogin:
                            // Only open a ManualLogin window if one is not already open
                            if (!_windowService.IsLoginWindowOpen())
                            {
                                LoginViewModel loginViewModel = new LoginViewModel(_settings, _account, _casClient);
                                _windowService.OpenLoginWindow(loginViewModel);
                            }
                            break;

                        case LoginOption.TouchLogin:
                            // Only open a TouchLogin window if one is not already open
                            if (!_windowService.IsLoginTouchWindowOpen())
                            {
                                LoginTouchViewModel loginTouchViewModel = new LoginTouchViewModel(_settings, _account, _casClient,_windowService);

                                _windowService.OpenLoginTouchWindow(loginTouchViewModel);
                            }
                            break;
                    }
                }
                else // Not connected to CMS Atlas, go based on the failover behavior
                {

                    // Every failover case ends the handler without further action. The setting
                    // matters only later, when the design list message text is built.
                    switch (_settings.CMSLaunchSettings.FailoverBehavior)
                    {
                        case FailoverBehaviorSetting.Invalid:
                            return;

                        case FailoverBehaviorSetting.FailOverToLast:
                            // Just fall through - this special failover action can get all info 
                            // it needs to continue from the settings received. No need for a 
                            // message to get a design list.
                            return;

                        case FailoverBehaviorSetting.FailOverToRecent:
                            // nothing to do, continue on to design list that does something based on whether we're connected to atlas or not
                            break;
                    }

                }
            }
        }

        private void CasClient_ConnectionStateUpdateReceived(object sender, ConnectionStateUpdateEventArgs e)
        {
            if (e.Target == ConnectionStateSubscriptionTarget.Atlas)
            {
                var isConnectedToAtlas = (e.State == ConnectionState.Connected) ? true : false;

                // Only a change counts. For example, a stored false followed by Connected gives
                // true, while a second Connected update in a row gives false.
                var reconnectedToAtlas = (_isConnectedToAtlas == false && isConnectedToAtlas == true) ? true : false;

                _isConnectedToAtlas = isConnectedToAtlas;

                if (reconnectedToAtlas) // make window go away if it is still open
                {
                    // Closing the windows and asking for the configuration again restarts the flow
                    // from the settings handler, as on first connect.
                    _windowService.CloseAllWindows();
                    _casClient.GetLauncherConfiguration();
                }
            }
        }

        private void CasClient_LoginResponseReceived(object sender, LoginResponseEventArgs e)
        {
            // Roles and the edit flag are copied into the shared account for every result,
            // including failures.
            _account.CanEditPositionSettings = e.CanEditPositionSettings;
            _account.Roles = e.Roles;

            switch (e.LoginResult)
            {
                case LoginResponse.AtlasLoginStatus.Success:
                    // The manual login window is checked first, and only one login window is
                    // closed.
                    if (_windowService.IsLoginWindowOpen())
                    {
                        _windowService.CloseLoginWindow();
                    }
                    else if (_windowService.IsLoginTouchWindowOpen())
                    {
                        _windowService.CloseTouchLoginWindow();
                    }
                    break;
                case LoginResponse.AtlasLoginStatus.InvalidCredentials:
                    // With AutoLogin the message also tells the user to contact an administrator.
                    if (_settings.CMSLaunchSettings.Login == LoginOption.AutoLogin)
                    {
                        ShowErrorWindow("Invalid credentials! Unable to log in. Please contact your system administrator.");
                    }
                    else
                    {
                        ShowErrorWindow("Error: Invalid credentials");
                    }
                    break;
                case LoginResponse.AtlasLoginStatus.LicenseClientCountExceeded:
                    if (_settings.CMSLaunchSettings.Login == LoginOption.AutoLogin)
                    {
                        ShowErrorWindow("Unable to log in: Licensed Client count exceeeded.");
                    }
                    else
                    {
                        ShowErrorWindow("Error: CMS Licensed Client count exceeded");
                    }
                    break;
                // ConnectionFailure and any other result open no window.
                case LoginResponse.AtlasLoginStatus.ConnectionFailure:
                    break;
                default:
                    break;
            }
        }

        private void CasClient_DesignListReceived(object sender, DesignListEventArgs e)
        {
            // Add a local design if we launched the application with a file association
            if (App.Args?.Length > 0 && _settings.ShowLocalDesigns && File.Exists(App.Args[0]))
            {
                if (!e.DesignList.Any(file => file.FileName == App.Args[0]))
                {
                    e.DesignList.Add(new DesignResponseEntry()
                    {
                        DesignName = Path.GetFileNameWithoutExtension(App.Args[0]),
                        FileName = App.Args[0],
                        Timestamp = File.GetLastWriteTime(App.Args[0]).ToString()
                    });
                }
            }



            if (_settings.ConnectToCMSAtlas && _settings.CMSLaunchSettings.Enabled) // CMS Management Enabled
            {
                if (_isConnectedToAtlas) // Connected to CMS
                {
                    // With local designs shown, a count of zero means the command-line file was
                    // not added either, so the selection window opens empty with a note.
                    if (e.DesignList.Count == 0)
                    {
                        if (_settings.ShowLocalDesigns)
                        {
                            ShowDesignSelectionWindow(e.DesignList, "The user is not assigned any design files.");
                        }
                        else
                        {
                            ShowErrorWindow("The user is not assigned any design files!  Please contact your system administrator.");
                        }

                    }
                    else if (e.DesignList.Count == 1)
                    {
                        // A single design is requested straight away unless local designs are
                        // shown, in which case the user still chooses.
                        if (_settings.ShowLocalDesigns)
                        {
                            ShowDesignSelectionWindow(e.DesignList);
                        }
                        else
                        {
                            _casClient.SendRequestDesignRequest(e.DesignList[0]);
                        }
                    }
                    else // More than 1
                    {
                        ShowDesignSelectionWindow(e.DesignList);
                    }
                }
                else // Not Connected to CMS
                {
                    // Example: FailOverToLast with local designs gives "Unable to connect to
                    // CMS. Showing last launched and local file(s)", while Invalid adds nothing.
                    // The non-empty text puts the window into its error state.
                    string message = "Unable to connect to CMS.";

                    if (_settings.CMSLaunchSettings.FailoverBehavior == FailoverBehaviorSetting.FailOverToLast)
                    {
                        message += " Showing last launched";
                        if (_settings.ShowLocalDesigns)
                            message += " and local";
                        message += " file(s)";
                    }
                    else if (_settings.CMSLaunchSettings.FailoverBehavior == FailoverBehaviorSetting.FailOverToRecent)
                    {
                        message += " Showing local files";
                    }

                    ShowDesignSelectionWindow(e.DesignList, message);
                }
            }
            else // CMS Management Disabled
            {
                if (_settings.ShowLocalDesigns)
                {
                    ShowDesignSelectionWindow(e.DesignList);
                }
                else
                {
                    // With no selection window, the command-line file is requested if it exists,
                    // otherwise an empty file name is sent.
                    if (App.Args?.Length > 0 && File.Exists(App.Args[0])) // Fix for DRS-10489
                    {
                        _casClient.SendRequestDesignRequest(App.Args[0]);
                    }
                    else
                    {
                        _casClient.SendRequestDesignRequest("");
                    }
                }
            }
        }

        /// <summary>
        /// Opens at most one connection error window. The hardware type passed depends on
        /// FileSystemService.IsTiproInstalled().
        /// </summary>
        private void ShowConnectionErrorWindow(string message)
        {
            // If the connection error window is not already open
            if (!_windowService.IsConnectionErrorWindowOpen()) {
                var viewModel = new ConnectionErrorViewModel(
                    FileSystemService.IsTiproInstalled()
                        ? HardwareDeviceType.Tipro
                        : HardwareDeviceType.Unknown, message);

            _windowService.OpenConnectionErrorWindow(viewModel);
            }
        }

        private void ShowErrorWindow(string message)
        {
            // When a window that takes notifications is open, the text is broadcast as a
            // NotificationMessage instead of opening a second window. If an error window is
            // already open, the message is dropped.
            if (_windowService.IsAnyNotifiableWindowOpen())
            {
                Messenger.Default.Send(new NotificationMessage(message));
            }
            else if (!_windowService.IsErrorWindowOpen())
            {
                var viewModel = new ErrorViewModel(_settings, message);
                _windowService.OpenErrorWindow(viewModel);
            }
        }

        /// <summary>
        /// Does nothing if a selection window is already open, so a later list is not shown. A
        /// non-empty errorText sets IsError, so the default empty string means no error state.
        /// </summary>
        private void ShowDesignSelectionWindow(List<DesignResponseEntry> designList, string errorText = "")
        {
            if (!_windowService.IsDesignSelectionWindowOpen())
            {
                var viewModel = new DesignSelectionViewModel(_settings, _account, designList, _casClient);
                viewModel.ErrorMessage = errorText;
                viewModel.IsError = !String.IsNullOrEmpty(errorText);
                _windowService.OpenDesignSelectionWindow(viewModel);
            }
        }

        private void CasClient_DesignResponseReceived(object sender, DesignResponseEventArgs e)
        {
            switch (e.Result)
            {
                // A successful design request ends the launcher.
                case DesignResponse.DesignResult.Success:
                    logger.Debug("Received Design Response of Success");
                    ShutDownApplication();
                    break;
                case DesignResponse.DesignResult.LicenseClientCountExceeded:
                    logger.Debug("Received Design Response of License Client Count Exceeded");
                    ShowErrorWindow("Error: Unable to open " + e.DesignFileName +".\r\nCMS Licensed Client count exceeded");
                    break;
                case DesignResponse.DesignResult.FileDoesNotExist:
                    logger.Debug("Received Design Response of File Does Not Exist");
                    ShowErrorWindow("Error: Unable to open " + e.DesignFileName + ".\r\nCMS reports file is not available");
                    break;
                case DesignResponse.DesignResult.NoActiveLogin:
                    logger.Debug("Received Design Response of No Active Login");
                    ShowErrorWindow("Error: Unable to open " + e.DesignFileName + ".\r\nCMS reports there is no active login for the current session");
                    break;
                case DesignResponse.DesignResult.LoginFailure:
                    logger.Debug("Received Design Response of Login Failure");
                    ShowErrorWindow("Error: Unable to open " + e.DesignFileName + ".\r\nCMS reports login failure");
                    break;
                case DesignResponse.DesignResult.UserDoesNotHavePermission:
                    logger.Debug("Received Design Response of User Does Not Have Permission");
                    ShowErrorWindow("Error: Unable to open " + e.DesignFileName + ".\r\nCMS reports user does not have access to the selected design");
                    break;
                case DesignResponse.DesignResult.LocalFileDoesNotExist:
                    logger.Debug("Received Design Response of Local file does not exist");
                    ShowErrorWindow("Error: Unable to open " + e.DesignFileName + ".\r\nThe selected design was not found");
                    break;
                // Unknown results still report the file name, with a generic message.
                default:
                    logger.Debug("Received Design Response of unspecified error");
                    ShowErrorWindow("Error: Unable to open " + e.DesignFileName + " due to unspecified error.\r\nPlease contact your system administrator");
                    break;
            }
        }
        /// <summary>
        /// Same recovery as a reconnect: close every window and request the configuration again,
        /// which runs the settings flow again.
        /// </summary>
        private void CasClient_UpdatedConfigurationNotificationReceived(object sender, EventArgs e)
        {
            _windowService.CloseAllWindows();
            _casClient.GetLauncherConfiguration();
           
        }
    }
}
