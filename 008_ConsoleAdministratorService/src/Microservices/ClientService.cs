/*
 * Hosts a loopback TCP service on port 8872 for local client applications, and keeps one
 * ClientServiceTcpWrapper for each accepted socket in _clients. TcpSocketManager reports sockets
 * through its Clients collection. An addition creates and wires a wrapper, a removal drops it, and
 * a reset closes every wrapper. HandleIncomingConnection then routes each socket's traffic to its
 * wrapper by remote endpoint. Host-supplied delegates and this class's events are copied onto each
 * wrapper when it is created. The internal Send and Handle methods push messages to wrappers,
 * chosen by application type or by subscription flags.
 */
namespace ConsoleAdministratorService.Microservices
{
    using ConsoleAdministratorService.Configuration;
    using ConsoleAdministratorService.Network;
    using System;
	using System.Collections.Generic;
	using System.Collections.Specialized;
    using System.Linq;
	using System.Net;
	using System.Net.Sockets;
	using System.Threading.Tasks;
	using Cyvavex.CAS.Common.Messages.Client;
	using Cyvavex.CAS.Common.Messages.Common;
	using Cyvavex.CAS.Common.Network;
	using Cyvavex.CAS.Common.Utilities.Definitions;
	using TIProInterface;

	/// <summary>
	/// Event arguments that carry a received message together with the wrapper of the client that
	/// produced it; Client is readable only within the assembly.
	/// </summary>
	public class ClientServiceMessageEventArgs : MessageEventArgs
	{
		public ClientServiceMessageEventArgs(ClientServiceTcpWrapper client, MessageBase message)
		{
			Client = client;
			Message = message;
		}
		internal ClientServiceTcpWrapper Client { get; private set; }
	}

	public class ClientService
    {
        private TcpSocketManager _tcpInterfacer;
        private readonly CSoftClientSettings _settings;

        /// <summary>
        /// Delegate properties with private getters are set by the host and read here only when a
        /// new wrapper is wired. They must be set before clients connect, because each wrapper
        /// keeps the value it saw at that moment.
        /// </summary>
        public delegate (DeviceType licensedDevice, string hardwareSerialNumber, HardwareDeviceType hardwareDeviceType) GetDeviceLicenseDelegate();
        public GetDeviceLicenseDelegate GetDeviceLicense { private get; set; }
        public delegate string StringDelegate();
        public StringDelegate GetTiproSerialNumber { private get; set; }
        public delegate bool GetConnectionStateDelegate();
        public GetConnectionStateDelegate GetAtlasConnectionState { private get; set; }
        public delegate bool LicenseSupportsRemoteManagementDelegate();
        public LicenseSupportsRemoteManagementDelegate LicenseSupportsRemoteManagement { private get; set; }
        public delegate List<DiskInformation> GetDiskInformationDelegate();
        public GetDiskInformationDelegate GetDiskInformation { get; set; }
        public delegate List<AdapterInterface> GetNetworkAdaptersDelegate();
        public GetNetworkAdaptersDelegate GetNetworkAdapters { get; set; }
        public delegate Task<object> SendToAtlasAndGetResponseDelegate(object sender, MessageBase message);
        public SendToAtlasAndGetResponseDelegate SendMessageToAtlasAndGetResponse { private get; set; }
        

        /// <summary>
        /// Inside this class these names denote the backing delegates, so += during wiring copies
        /// the current subscriber list onto the wrapper. Handlers added to these events after a
        /// client has connected never reach that client.
        /// </summary>
        public event EventHandler<ClientServiceMessageEventArgs> SendMessageToAtlas;
        public event EventHandler<RestartMessageEventArgs> StartOrRestartConsoleApplication;
        public event EventHandler<ClientServiceMessageEventArgs> StartConsoleConfigurationToolRequestReceived;
        public event EventHandler StartOrRefreshConsoleLauncher;
        public event EventHandler<ClientServiceMessageEventArgs> ChangeNetworkSettingsMessageReceived;
        public event EventHandler<ClientServiceMessageEventArgs> UpdateHostMessageReceived;
        public event EventHandler ShutdownDevice;
        public event EventHandler RestartDevice;
        public event EventHandler DiskCleanup;
        public event EventHandler LaunchTouchscreenCalibration;
        public event EventHandler<ClientServiceMessageEventArgs> ShutdownResponseReceived;
        internal event EventHandler<ConfigurationUpdatedEventArgs> ConfigurationUpdated;
		internal event EventHandler<ConnectionStateChangedEventArgs> ClientAppConnectionStateChanged;

		internal class ConnectionStateChangedEventArgs : EventArgs
		{
			internal ConnectionStateChangedEventArgs(bool connected, ClientApplication application)
			{
				Connected = connected;
				Application = application;
			}
			internal bool Connected { get; private set; }
			internal ClientApplication Application { get; private set; }
			/// <summary>
			/// Set only for disconnection notifications, from the wrapper's ConnectionCloseReason;
			/// connection notifications leave it at its default, Unknown.
			/// </summary>
			internal ClientApplicationDisconnectionReason CloseReason { get; set; }
		}

		/// <summary>
		/// Wrappers for the currently accepted sockets, identified only by their remote endpoint;
		/// more than one wrapper may report the same application type.
		/// </summary>
		private readonly List<ClientServiceTcpWrapper> _clients = new List<ClientServiceTcpWrapper>(2);

        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        internal enum ClientApplicationDisconnectionReason
        {
            Unknown = 0,
            ConsoleLauncherSuccessfulLaunch = 1
        }

        /// <summary>
        /// Only stores the settings; no socket exists until Start is called.
        /// </summary>
        public ClientService(CSoftClientSettings settings)
        {
            _settings = settings;
        }

        public void Start()
        {
            Logger.Info("CSoft microservice TCP Server is starting");

            // Binds to IPAddress.Loopback only, so only processes on the same machine can connect;
            // the collection handler is attached before the server runs.
            _tcpInterfacer = new TcpSocketManager(Logger, HandleIncomingConnection, new IPEndPoint(IPAddress.Loopback, 8872));
            _tcpInterfacer.Clients.CollectionChanged += HandleClientConnected;
            _tcpInterfacer.RunServerAsync();
        }

        public void Stop()
        {
            Logger.Info("Shutting down CSoft microservice");

            // _tcpInterfacer is null until Start has run, so calling Stop before Start only logs.
            if (_tcpInterfacer != null)
            {
                // The stop task is not awaited, so clearing the clients begins while the server
                // may still be shutting down.
                _tcpInterfacer.StopServerAsync();
                lock (_tcpInterfacer.Clients)
                    _tcpInterfacer.Clients.Clear();   // Will clean all clients too
            }
        }

        /// <summary>
        /// Callback passed to TcpSocketManager in Start; the returned flag tells it whether to
        /// close the socket. A socket with no wrapper, for example one already removed, is closed,
        /// otherwise the wrapper's Process result decides.
        /// </summary>
        public async Task<bool> HandleIncomingConnection(TcpClient client)
        {
            bool closeClientSocket = false;

            var ClientServiceTcpWrapper = _clients.FirstOrDefault(lc => lc.RemoteEndpoint == client.Client.RemoteEndPoint as IPEndPoint);

            if (ClientServiceTcpWrapper != null)
            {
                closeClientSocket = await ClientServiceTcpWrapper.Process();
            }
            else
            {
                Logger.Warn("HandleReceivedPacket: No client matches " + (client.Client.RemoteEndPoint as IPEndPoint)?.ToString() + ". Closing socket.");
                closeClientSocket = true;
            }

            return closeClientSocket;
        }

        private void HandleClientConnected(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                {
                    // Each added TcpClient gets at most one wrapper; a second addition for an
                    // endpoint already held only logs a warning.
                    foreach (TcpClient client in e.NewItems)
                    {
	                    if (_clients.FirstOrDefault(lc => lc.RemoteEndpoint == client.Client.RemoteEndPoint as IPEndPoint) != null)
                        {
                            Logger.Warn("Client {" + (client.Client.RemoteEndPoint as IPEndPoint) + "} already exists.");
                        }
                        else
                        {
                            // The serial number is read once per connection; if the delegate is
                            // unset or returns null, the wrapper gets "N/A".
                            var CSoftClient = new ClientServiceTcpWrapper(_settings, GetTiproSerialNumber?.Invoke() ?? "N/A", client);

                            CSoftClient.GetDeviceLicense += GetDeviceLicense;
                            CSoftClient.SendMessageToAtlas += SendMessageToAtlas;
                            CSoftClient.StartOrRestartConsoleApplication += StartOrRestartConsoleApplication;
                            CSoftClient.CloseConsoleApplication += CloseConsoleApplication;
                            CSoftClient.StartConsoleConfigurationToolRequestReceived += StartConsoleConfigurationToolRequestReceived;
                            CSoftClient.StartOrRefreshConsoleLauncher += StartOrRefreshConsoleLauncher;
                            CSoftClient.ShutdownResponseReceived += ShutdownResponseReceived;
                            CSoftClient.ChangeNetworkSettingsMessageReceived += ChangeNetworkSettingsMessageReceived;
                            CSoftClient.UpdateHostMessageReceived += UpdateHostMessageReceived;
                            CSoftClient.ShutdownDevice += ShutdownDevice;
                            CSoftClient.RestartDevice += RestartDevice;
                            CSoftClient.DiskCleanup += DiskCleanup;
                            CSoftClient.LaunchTouchscreenCalibration += LaunchTouchscreenCalibration;
                            CSoftClient.GetDiskInformation += GetDiskInformation;
                            CSoftClient.GetNetworkAdapters += GetNetworkAdapters;
                            // Evaluated on every call against the live _clients list. It returns
                            // true when any connected wrapper reports CSoft or VisualConnect; for
                            // example, one CSoft client plus one other client gives true.
                            CSoftClient.GetConsoleConnectionState += () =>
                            {
                                bool consoleIsConnected =
                                    _clients.Any(c => c.Application == ClientApplication.CSoft || c.Application == ClientApplication.VisualConnect);

                                foreach (var c in _clients)
                                {
                                    Logger.Debug("Client Index:" + _clients.IndexOf(c) + " Client Type: " + c.Application);
                                }

                                Logger.Debug("Initial console connected status: " + consoleIsConnected);

                                return consoleIsConnected;
                            };
                            // Assigned rather than combined, so the wrapper holds exactly the
                            // delegate set on this service at connection time, or null.
                            CSoftClient.GetAtlasConnectionState = GetAtlasConnectionState;
                            CSoftClient.SendMessageToAtlasAndGetResponse += SendMessageToAtlasAndGetResponse;
                            CSoftClient.ConfigurationUpdated += ConfigurationUpdated;
                            _clients.Add(CSoftClient);
                        }

                        // Our client has connected
                        var connectedClient = _clients.FirstOrDefault(c => c.RemoteEndpoint == client.Client.RemoteEndPoint as IPEndPoint);
                        // Raised for duplicates as well, because the existing wrapper is found;
                        // Application is whatever the wrapper reports at this point.
                        if (connectedClient != null)
                        {
							ClientAppConnectionStateChanged?.Invoke(this, new ConnectionStateChangedEventArgs(true, connectedClient.Application));
	                    }
					}

                    break;
                }

                case NotifyCollectionChangedAction.Remove:
                {
                    foreach (TcpClient client in e.OldItems)
                    {
                        // The null checks let removal go on when a socket no longer has an
                        // underlying Client; such an entry matches no wrapper and only logs.
                        var clientToRemove = _clients.FirstOrDefault(c => c.RemoteEndpoint != null && (client.Client != null && c.RemoteEndpoint == client.Client.RemoteEndPoint as IPEndPoint));

                        // Removes every wrapper on that endpoint, while only the first one found
                        // is reported in the event below.
                        _clients.RemoveAll(lc => lc.RemoteEndpoint != null && lc.RemoteEndpoint == (client.Client?.RemoteEndPoint as IPEndPoint));

                        if (clientToRemove != null)
                        {
                            Logger.Debug($"Removed {clientToRemove} ({_clients.Count} total)");

							ClientAppConnectionStateChanged?.Invoke(this, new ConnectionStateChangedEventArgs(false, clientToRemove.Application) { CloseReason = clientToRemove.ConnectionCloseReason});
                        }
                        else
                        {
                            Logger.Debug($"Warning: Found no matching client to remove. ({_clients.Count} total)");
                        }
                    }

                    break;
                }

                case NotifyCollectionChangedAction.Reset:
                {
                    // Reset carries no item list, so every wrapper is closed and the list is
                    // emptied; no disconnection event is raised for them.
                    foreach (var client in _clients)
                    {
                        client.Close();
                    }

                    _clients.Clear();
                    break;
                }
                default:
                {
                    Logger.Warn("Unexpected TCPInterfacer action");
                    break;
                }
            }
        }
        /// <summary>
        /// Wrapper for sending a message to another clientcode, including Atlas, Console, local CSoft
        /// </summary>
        /// <param name="targetApp">The client to which to send the message</param>
        /// <param name="messageBase">The underlying message</param>
        /// <returns>true if at least one clientcode of the requested type found</returns>
        internal bool SendToClient(ClientApplication targetApp, MessageBase messageBase)
        {
            bool result = false;
            // Every wrapper of the requested type receives the message. For example, two CSoft
            // wrappers both get it and true is returned, while no match gives false.
            var consoleClient = _clients.FindAll(client => client.Application == targetApp);

            foreach (var c in consoleClient)
            {
                result = true;
                c.Send(messageBase);    
            }

			return result;
        }

		internal bool IsClientConnected(ClientApplication targetApp)
		{
			// Counts a client only while its wrapper is in _clients, so it turns false as soon as
			// the Remove or Reset branch drops the wrapper.
			return _clients.Any(client => client.Application == targetApp);
		}

        internal void HandleAtlasConnectionStateChanged(ConnectionState newState)
        {
            // Only wrappers with SubscribedToAtlasConnectionStateChangedEvents set receive the
            // update, each as its own ConnectionStateUpdate targeting Atlas.
            foreach (var client in _clients.FindAll(client => client.SubscribedToAtlasConnectionStateChangedEvents))
            {
                client.Send(new ConnectionStateUpdate
                {
                    Target = ConnectionStateSubscriptionTarget.Atlas,
                    State = newState
                });
            }
        }

        internal void HandleHardwareKeyPressed(DTMFKeyPressedEventArgs e)
        {
            foreach (var client in _clients.FindAll(client => client.SubscribedToHardwareKeyEvents))
            {
                // Any key state other than Down is sent as Up.
                client.Send(new HardwareKeyPressedEvent
                {
                    Key = e.KeyString,
                    State = e.State == DTMFKeyPressedEventArgs.KeyState.Down ? HardwareKeyPressedEvent.KeyState.Down : HardwareKeyPressedEvent.KeyState.Up
                });
            }
        }

        /// <summary>
        /// Hooked to each wrapper's CloseConsoleApplication in HandleClientConnected, so any client
        /// can ask every CSoft client to stop the service and exit; whether one was found is
        /// discarded.
        /// </summary>
        public void CloseConsoleApplication(object sender, EventArgs e) => SendToClient(ClientApplication.CSoft, new ShutdownRequest(CsoftRestartBehavior.StopServiceAndExit));
    }
}
