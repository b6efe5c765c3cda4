/*
 * Keeps one connection to the local service and turns its traffic into events for the view models.
 * The constructor creates the client with auto-reconnect, attaches handlers and starts connecting.
 * Each completed connection sends a launcher configuration request, and the configuration reply
 * can in turn send subscriptions for Atlas connection state and hardware key presses. Incoming
 * messages are matched by runtime type and raised again on the WPF dispatcher, so subscribers run
 * on the UI thread. The public send methods post requests whose replies come back later through
 * those events, and Stop detaches the handlers and closes the connection.
 */
using System;
using System.Linq;
using System.Windows;
using Cyvavex.CAS.Client;
using Cyvavex.CAS.Common.Messages.Client;
using Cyvavex.CAS.Common.Messages.Common;
using NLog;
using GalaSoft.MvvmLight.Messaging;
using Console_Launcher_App.ViewModel;
using Cyvavex.CAS.Common.Utilities.Definitions;
using Cyvavex.CAS.Common.Messages.Client.Model;

namespace Console_Launcher_App.Services
{
    public class ConsoleLauncherClientService : IConsoleLauncherClientService
    {
        /// <summary>
        /// Also passed to the ServiceClient, so the client's own log entries go to this class's
        /// logger.
        /// </summary>
        private NLog.ILogger logger;

        /// <summary>
        /// Created once per service instance; its handlers are attached in the constructor and
        /// removed in Stop.
        /// </summary>
        private readonly ServiceClient client;

        /// <summary>
        /// Raised only for the CONNECTED and REMOTE_CLOSED socket states, with true and false; other
        /// states raise nothing.
        /// </summary>
        public event EventHandler<ClientConnectionStateChangedEventArgs> ClientConnectionStateChanged;

        public event EventHandler<ConnectionStateUpdateEventArgs> ConnectionStateUpdateReceived;

        public event EventHandler<LauncherSettingsEventArgs> LauncherSettingsReceived;

        public event EventHandler UpdatedConfigurationNotificationReceived;

        public event EventHandler<RoleListEventArgs> RoleListReceived;

        public event EventHandler<UserListEventArgs> UserListReceived;

        public event EventHandler<LoginResponseEventArgs> LoginResponseReceived;

        public event EventHandler<DesignListEventArgs> DesignListReceived;

        public event EventHandler<DesignResponseEventArgs> DesignResponseReceived;

        public event EventHandler<HardwareKeyEventArgs> HardwareKeyEventReceived;

        /// <summary>
        /// Handlers are attached before ConnectAsync so that events from the first connection
        /// attempt are not missed.
        /// </summary>
        public ConsoleLauncherClientService()
        {
            logger = LogManager.GetCurrentClassLogger();

            client = new ServiceClient(logger);
            client.AutoReconnect = true;
            client.MessageReceived += OnMessageReceived;
            client.SocketStateChanged += OnSocketStateChangedAsync;
            client.ConnectionCompleted += OnConnectionCompleted;

            // Not awaited: ConnectAsync is async void, so the constructor returns before the
            // connection is made and a failure is only logged.
            ConnectAsync();                    
        }

        /// <summary>
        /// Being async void, callers cannot await it or see its exceptions, so any failure of the
        /// connect is caught and logged here instead.
        /// </summary>
        public async void ConnectAsync()
        {
            try
            {
                logger.Info("Attempting to connect to service...");
                await client.ConnectAsync();
            }
            catch (Exception e)
            {
                logger.Error(e, "Unable to Connect!");
            }
        }

        /// <summary>
        /// Each time the client reports a completed connection the launcher configuration is
        /// requested again, so settings follow every connection the client completes.
        /// </summary>
        private void OnConnectionCompleted(object sender, EventArgs e)
        {
            logger.Info("Connected to service");
            GetLauncherConfiguration();
        }

        /// <summary>
        /// Runs synchronously despite its name; Dispatcher.Invoke blocks the calling thread until
        /// UI subscribers have handled the change, unlike the queued BeginInvoke used for messages.
        /// </summary>
        private void OnSocketStateChangedAsync(object sender, Cyvavex.CAS.Common.Utilities.Definitions.ClientConnectionState e)
        {
            logger.Warn("Socket State Changed to {0}", e.ToString());

            if (e == ClientConnectionState.CONNECTED)
            {
                Application.Current.Dispatcher.Invoke(() => { ClientConnectionStateChanged?.Invoke(this, new ClientConnectionStateChangedEventArgs(true)); });
            }
            else if (e == ClientConnectionState.REMOTE_CLOSED)
            {
                Application.Current.Dispatcher.Invoke(() => { ClientConnectionStateChanged?.Invoke(this, new ClientConnectionStateChangedEventArgs(false)); });
            }

        }

        /// <summary>
        /// The switch matches the message's runtime type; each case logs the message and queues its
        /// event with BeginInvoke, so the receiving thread does not wait for UI handlers.
        /// </summary>
        private void OnMessageReceived(object sender, Cyvavex.CAS.Common.Messages.Common.MessageEventArgs e)
        {
            switch (e.Message)
            {                      
                case LauncherConfigurationResponse m:
                    {
                        logger.Info($"Received {m}");

                        // The event is only queued, so the subscription requests below may be sent
                        // before UI subscribers have seen the new settings.
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            LauncherSettingsReceived?.Invoke(this, new LauncherSettingsEventArgs(m.Model));
                        }));

                        //Connect to atlas
                        if (m.Model.ConnectToCMSAtlas)
                        {
                            // Replies to this subscription arrive as ConnectionStateUpdate
                            // messages, handled in the next case.
                            SendAtlasConnectionStateSubscription();
                        }

                        //If is a touchscreen device, subscribe to Hardware Key Pressed events
                        if(m.Model.HardwareDeviceType == HardwareDeviceType.EliteDeskKeyboard || m.Model.HardwareDeviceType == HardwareDeviceType.EliteDeskTouchscreen)
                        {
                            // Only the two EliteDesk types subscribe; for any other type, such as
                            // Touchscreen, HardwareKeyEventReceived is never raised.
                            SendHardwareKeyPressedEventSubscription();
                        }
                    }
                    break;
                case ConnectionStateUpdate m:
                    {
                        logger.Info($"Received {m}");

                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            ConnectionStateUpdateReceived?.Invoke(this, new ConnectionStateUpdateEventArgs()
                            { 
                                Target = m.Target,
                                State = m.State 
                            });
                        }));
                    }
                    break;
                case LoginResponse m:
                    {
                        logger.Info($"Received {m}");

                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // Roles is not set here, so subscribers receive it as null.
                            LoginResponseReceived?.Invoke(this, new LoginResponseEventArgs()
                            {
                                LoginResult = m.Result,
                                CanEditPositionSettings = m.CanEditPositionSettings
                            });
                        }));
                    }
                    break;

                case DesignListMessage m:
                    {
                        logger.Info($"Received {m}");

                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // ToList copies the received designs into a new list; Designs must not
                            // be null, since ToList throws on null.
                            DesignListReceived?.Invoke(this, new DesignListEventArgs()
                            {
                                DesignList = m.Designs.ToList()
                            });
                        }));
                    }                
                    break;  
                    
                case DesignResponse m:
                    {
                        logger.Info($"Received {m}");

                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            DesignResponseReceived?.Invoke(this, new DesignResponseEventArgs()
                            {
                                Result = m.Result,
                                DesignFileName = m.FileName
                            });
                        }));
                    }
                    break;

                case RoleListResponse m:
                    {
                        logger.Info($"Received {m}");

                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            RoleListReceived?.Invoke(this, new RoleListEventArgs()
                            {
                                Roles = m.Roles
                            });
                        }));
                    }
                    break;
                case UsersByRoleResponse m:
                    {
                        logger.Info($"Received {m}");

                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            UserListReceived?.Invoke(this, new UserListEventArgs()
                            {
                                Users = m.Users
                            });
                        }));
                    }
                    break;
                case UpdatedConfigurationNotification m:
                    {
                        logger.Info($"Received {m}");

                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            UpdatedConfigurationNotificationReceived?.Invoke(this, EventArgs.Empty);
                        }));
                    }
                    break;
                case HardwareKeyPressedEvent m:
                    {
                        logger.Info($"Received {m}");

                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            HardwareKeyEventReceived?.Invoke(this, new HardwareKeyEventArgs()
                            {
                                Key = m.Key,
                                State = m.State == HardwareKeyPressedEvent.KeyState.Down ? HardwareKeyEventArgs.KeyState.Down : HardwareKeyEventArgs.KeyState.Up
                            });
                        }));
                    }
                    break;
                default:
                    // Unknown message types are logged and dropped; no event is raised for them.
                    logger.Info("Received unexpected message - ignoring! Message={" + e.Message + "}\r\n");
                    break;
            }

        }

        /// <summary>
        /// Unlike the other send methods it checks Connected first; when disconnected it logs and
        /// sends nothing, and the next completed connection sends the request again.
        /// </summary>
        public void GetLauncherConfiguration()
        {
            if(client.Connected)
            {
                logger.Info("Sending LauncherConfigurationRequest...");
                client.Send(new LauncherConfigurationRequest());
            }
            else
            {
                logger.Error("Unable to send LauncherConfigurationRequest request.  Service not detected!");
            }
          
        }

        //subscribe to atlas connection status
        private void SendAtlasConnectionStateSubscription()
        {
            // Asks the service to report Atlas connection state changes to this client.
            client.Send(new ConnectionStateSubscriptionRequest()
            {
                Target = ConnectionStateSubscriptionTarget.Atlas
            });
        }

        //subscribe to HardwareKeyPressedEvent
        private void SendHardwareKeyPressedEventSubscription()
        {
            client.Send(new HardwareKeyEventSubscriptionRequest()
            {
                Active = true
            });
        }

        public void GetRoleRequest()
        {
            client.Send(new RoleListRequest());
        }

        public void GetUsersByRoleRequest(string role)
        {
            client.Send(new UsersByRoleRequest()
            {
                Role = role
            });
        }

        public void SendLoginRequest(string username, string authToken)
        {
            client.Send(new LoginMessage()
            {
                Username = username,
                AuthorizationToken = authToken
            });
        }

        /// <summary>
        /// Sends both file name and hash from a listed design entry; design must not be null
        /// because its fields are read directly.
        /// </summary>
        public void SendRequestDesignRequest(DesignResponseEntry design)
        {
            client.Send(new DesignRequestMessage() {
                FileName = design.FileName,
                FileHash = design.FileHash
            });
        }

        /// <summary>
        /// Sends only a file name and leaves FileHash unset; with no argument the file name is an
        /// empty string.
        /// </summary>
        public void SendRequestDesignRequest(string design = "")
        {         
            client.Send(new DesignRequestMessage()
            {
                FileName = design
            });
        }

        public void SendStartConsoleConfigurationRequest()
        {
            client.Send(new StartConsoleConfigurationRequest());
        }

        /// <summary>
        /// Handlers are removed first so no further events fire during or after closing; Close also
        /// ends a client that is between connections and would otherwise reconnect.
        /// </summary>
        public void Stop()
        {
            client.MessageReceived -= OnMessageReceived;
            client.SocketStateChanged -= OnSocketStateChangedAsync;
            client.ConnectionCompleted -= OnConnectionCompleted;

            client.Close();
        }

    }
}
