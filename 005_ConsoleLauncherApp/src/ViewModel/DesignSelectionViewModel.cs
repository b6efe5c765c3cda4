/*
 * Drives the design selection screen. It is built from launcher settings, an account, the list of
 * designs and a client service. It shows the designs sorted by name, with the first supplied entry
 * preselected. Launch and Options forward requests to the client service, while Back and close
 * send messenger messages for other recipients to act on. It also listens for every
 * NotificationMessage on the default messenger and shows its text as an error, so the error state
 * can change at any time after construction.
 */
namespace Console_Launcher_App.ViewModel
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;

    using NLog;

    using Console_Launcher_App.Converters;
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;
    using GalaSoft.MvvmLight.Messaging;
    using Models;
    using Services;
    using Cyvavex.CAS.Common.Messages.Client.Model;
    using Cyvavex.CAS.Common.Messages.Common;
    using Cyvavex.CAS.Common.Utilities.Definitions;
    using Messages;

    public class DesignSelectionViewModel : ViewModelBase
    {
        private readonly LauncherConfigurationModel _launcherSettings;

        private readonly AccountModel _account;

        private readonly IConsoleLauncherClientService _clientService;

        /// <summary>
        /// Keeps the designs in supplied order; DesignFileCollection sorts on every read, so this
        /// order only decides which entry is preselected.
        /// </summary>
        private readonly ObservableCollection<DesignResponseEntry> designFileModels;

        /// <summary>
        /// The setter rejects null, so this is null only when the supplied list was empty.
        /// </summary>
        private DesignResponseEntry selectedDesignFile;

        private ILogger logger;

        private bool _isError;

        private string _errorMessage;

        private string _titlebarText;

        private Visibility _hardwareDependentVisibility;

        private Visibility _backButtonVisibility;

        private bool _allowBrowse;

        public DesignSelectionViewModel(
            LauncherConfigurationModel settings,
            AccountModel accountModel,
            IEnumerable<DesignResponseEntry> designList,
            IConsoleLauncherClientService client)
        {
            this._launcherSettings = settings;
            this._account = accountModel;
            this._clientService = client;
            // For example, a CSoftVersion of 3.2 gives the title "Console v3.2".
            this.TitlebarText = "Console v" + settings.CSoftVersion;
            this._hardwareDependentVisibility = HardwareDeviceToVisibilityConverter.Convert(settings.HardwareDeviceType);

            // The registration has no token, so every NotificationMessage sent through
            // Messenger.Default, from any sender, becomes an error shown by this view model.
            Messenger.Default.Register<NotificationMessage>(
                this,
                message =>
                    {
                        this.OnErrorMessage(message);
                    }
                );

            this.designFileModels = new ObservableCollection<DesignResponseEntry>(designList);
            // This preselects the first design in supplied order, not sorted order, and yields
            // null for an empty list.
            this.selectedDesignFile = this.designFileModels.FirstOrDefault();
            this.AllowBrowse = settings.ShowLocalDesigns;
            // The back button returns to the login window, so it is hidden under
            // LoginOption.None and visible for every other option; Hidden still reserves its
            // layout space.
            if (this._launcherSettings.CMSLaunchSettings.Login == LoginOption.None)
            {
                this._backButtonVisibility = Visibility.Hidden;
            }
            else
            {
                this._backButtonVisibility = Visibility.Visible;
            }

            this.logger = LogManager.GetCurrentClassLogger();

            // Initialize commands
            this.CloseApplicationCommand = new RelayCommand<Window>(
                this.CloseApplication);

            this.LaunchButtonPressCommand = new RelayCommand(
                this.OnLaunchButtonPressed);

            this.OptionsButtonPressCommand = new RelayCommand(
                this.OnOptionsButtonPressed);

            this.BackButtonPressCommand = new RelayCommand(
                this.OnBackButtonPressed);
        }

        private void OnLaunchButtonPressed()
        {
            // The selection can only be null when the supplied list was empty, so in that case
            // Launch sends nothing.
            if (this.selectedDesignFile != null)
            {
                this._clientService.SendRequestDesignRequest(this.selectedDesignFile);
            }
        }

        private void OnOptionsButtonPressed()
        {
            this._clientService.SendStartConsoleConfigurationRequest();
        }

        private void OnBackButtonPressed()
        {
            // Only sends an OpenLoginWindowMessage; this view model changes none of its own state.
            Messenger.Default.Send(new OpenLoginWindowMessage());
        }

        private void CloseApplication(Window window)
        {
            Messenger.Default.Send(new CloseApplicationMessage(window));
        }

        private void OnErrorMessage(NotificationMessage message)
        {
            // ErrorMessage is set before IsError, so the text is already in place when IsError's
            // change notification fires; nothing here resets IsError.
            this.ErrorMessage = message.Notification;
            this.IsError = true;
        }

        #region Getter and Setter

        public IEnumerable<DesignResponseEntry> DesignFileCollection
        {
            // Sort the designnames Alphabetically
            get
            {
                // OrderBy runs lazily on each read, using the default string comparer; for
                // example, "beta" and "Alpha" come out as Alpha, beta. Equal names keep their
                // supplied order, and no change notification is raised for this property.
                return this.designFileModels.OrderBy(a =>
                    {
                        return a.DesignName;
                    }
                 );
            }
        }

        public DesignResponseEntry SelectedDesignFile
        {
            get
            {
                return this.selectedDesignFile;
            }

            set
            {
                // Null is ignored, so a list control clearing its selection leaves the previous
                // design selected and raises no notification.
                if (value != null)
                {
                    this.selectedDesignFile = value;
                    this.RaisePropertyChanged("SelectedDesignFile");
                }
            }
        }

        public bool AllowBrowse
        {
            get
            {
                return this._allowBrowse;
            }

            set
            {
                this._allowBrowse = value;
                this.RaisePropertyChanged("AllowBrowse");
            }
        }

        public bool IsError
        {
            get
            {
                return this._isError;
            }

            set
            {
                this._isError = value;
                this.RaisePropertyChanged("IsError");
            }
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

        public string TitlebarText
        {
            get
            {
                return this._titlebarText;
            }

            set
            {
                this._titlebarText = value;
                this.RaisePropertyChanged("TitlebarText");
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

        public Visibility BackButtonVisibility
        {
            get
            {
                return this._backButtonVisibility;
            }

            set
            {
                this._backButtonVisibility = value;
                this.RaisePropertyChanged("BackButtonVisibility");
            }
        }

        #endregion

        #region Commands

        public RelayCommand<Window> CloseApplicationCommand { get; private set; }

        public RelayCommand LaunchButtonPressCommand { get; private set; }

        public RelayCommand OptionsButtonPressCommand { get; private set; }

        public RelayCommand BackButtonPressCommand { get; private set; }

        #endregion
    }
}
