/*
 * Serves one accepted TCP connection from a local client application. Process reads the socket in
 * a loop, collects the bytes, splits them into messages and hands each one to
 * ProcessClientMessage. That dispatcher answers some requests straight from the shared settings,
 * saves configuration changes, raises events or calls host-supplied delegates for device actions
 * and Atlas state, and forwards the remaining message types to Atlas while that link is up. All
 * outgoing traffic goes through Send(MessageBase), which can add designs to design lists and
 * serializes writes under a lock. Close cancels the read loop; Process then disposes the token,
 * and nothing recreates it.
 */
using ConsoleAdministratorService.Configuration;
using ConsoleAdministratorService.Network;
using ConsoleAdministratorService.Utilities;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using File = System.IO.File;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

using Cyvavex.CAS.Common.ExtensionMethods;
using Cyvavex.CAS.Common.Messages.Client;
using Cyvavex.CAS.Common.Messages.Client.Model;
using Cyvavex.CAS.Common.Messages.Common;
using Cyvavex.CAS.Common.Utilities;
using Cyvavex.CAS.Common.Utilities.Definitions;

using static Cyvavex.CAS.Common.Messages.Common.LoginResponse;

namespace ConsoleAdministratorService.Microservices
{
	/// <summary>Wrapper class for a TcpClient connection to ConsoleAdministratorService</summary>
	public class ClientServiceTcpWrapper
	{
		#region Fields
		/// <summary>
		/// Guards every write to _networkStream, because replies can come from the read loop, from
		/// awaited Atlas calls and from outside callers of Send at the same time.
		/// </summary>
		private readonly object _socketLock = new object();
		/// <summary>
		/// Settings object supplied by the owner. Handlers read it and write it back through
		/// ConfigWriter, and ConfigReader.RereadConfiguration can replace it through its ref
		/// parameter.
		/// </summary>
		ConsoleAdministratorService.Configuration.CSoftClientSettings _settings;
		string _hardwareSerialNumber;
		/// <summary>
		/// Stays null until Process creates it. Until then, Send(byte[], int) silently drops
		/// anything written.
		/// </summary>
		private NetworkStream _networkStream;
		/// <summary>
		/// Created once in the constructor. Close cancels it, and Process disposes it and sets the
		/// field to null when its loop ends.
		/// </summary>
		private CancellationTokenSource _processLoopCancelToken;
		/// <summary>
		/// Recent-design list built from the launch settings. Every local DesignListMessage draws
		/// on it, and successful local launches add to it.
		/// </summary>
		private RecentDesignsManager _recentDesigns;
		private TcpClient _client;
		#endregion

		#region Logging
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
		#endregion

		#region Events
		/// <summary>
		/// These delegate fields are called directly rather than through events. Some, such as
		/// GetDeviceLicense and GetAtlasConnectionState, are called without a null check, so the
		/// owner must assign them before Process starts handling messages.
		/// </summary>
		public ClientService.GetDeviceLicenseDelegate GetDeviceLicense;
		public ClientService.GetConnectionStateDelegate GetConsoleConnectionState;
		public ClientService.GetConnectionStateDelegate GetAtlasConnectionState;
		public ClientService.GetDiskInformationDelegate GetDiskInformation;
		public ClientService.GetNetworkAdaptersDelegate GetNetworkAdapters;
		public ClientService.SendToAtlasAndGetResponseDelegate SendMessageToAtlasAndGetResponse;
		/// <summary>
		/// Raised for messages that must travel over the Atlas connection. The event args carry
		/// this wrapper so that replies can be routed back.
		/// </summary>
		public event EventHandler<ClientServiceMessageEventArgs> SendMessageToAtlas;
		public event EventHandler<Cyvavex.CAS.Common.Messages.Common.RestartMessageEventArgs> StartOrRestartConsoleApplication;
		public event EventHandler CloseConsoleApplication;
		public event EventHandler<ClientServiceMessageEventArgs> StartConsoleConfigurationToolRequestReceived;
		public event EventHandler StartOrRefreshConsoleLauncher;
		public event EventHandler<ClientServiceMessageEventArgs> ChangeNetworkSettingsMessageReceived;
		public event EventHandler<ClientServiceMessageEventArgs> UpdateHostMessageReceived;
		public event EventHandler ShutdownDevice;
		public event EventHandler RestartDevice;
		public event EventHandler DiskCleanup;
		public event EventHandler LaunchTouchscreenCalibration;
		public event EventHandler<ClientServiceMessageEventArgs> ShutdownResponseReceived;
		/// <summary>
		/// Raised after every ChangePositionConfigurationRequest, whether or not any setting
		/// actually changed.
		/// </summary>
		internal event EventHandler<ConfigurationUpdatedEventArgs> ConfigurationUpdated;
		#endregion

		#region Properties
		/// <summary>
		/// Set to ConsoleLauncherSuccessfulLaunch whenever a successful DesignResponse is sent, so
		/// the owner can tell a normal launcher hand-off from other disconnects.
		/// </summary>
		internal ClientService.ClientApplicationDisconnectionReason ConnectionCloseReason { get; private set; }
		internal bool SubscribedToAtlasConnectionStateChangedEvents { get; private set; }
		internal bool SubscribedToHardwareKeyEvents { get; private set; }
		/// <summary>
		/// Inferred from the types of messages received (see UpdateApplication). It keeps its last
		/// value when a message type does not identify the client.
		/// </summary>
		public ClientApplication Application { get; private set; }
		/// <summary>
		/// Gives null when the socket is gone or its endpoint is not an IP endpoint.
		/// </summary>
		public IPEndPoint RemoteEndpoint => _client.Client?.RemoteEndPoint as IPEndPoint;
		#endregion

		#region Ctor
		/// <summary>Initializes a new instance of the <see cref="ClientServiceTcpWrapper"/> class.</summary>
		public ClientServiceTcpWrapper(ConsoleAdministratorService.Configuration.CSoftClientSettings settings, string hardwareSerialNumber, TcpClient tcpClient)
		{
			// The settings reference is kept as given, so changes made here are seen by the
			// caller's object until a reread replaces the field.
			_settings = settings;
			_hardwareSerialNumber = hardwareSerialNumber;
			_client = tcpClient;

			// Only one token exists per instance, and Process disposes it at the end. A second
			// Process call on the same instance has no live token to use.
			_processLoopCancelToken = new CancellationTokenSource();
			// The recent-design manager is constructed from LaunchSettings, which is the same
			// object later written out by ConfigWriter.WriteConfiguration.
			_recentDesigns = new RecentDesignsManager(settings.LaunchSettings);
		}
		#endregion

		/// <summary>Closes this instance.</summary>
		public void Close()
		{
			// This goes through ToString, so the log line shows the remote endpoint and the
			// detected application.
			Logger.Info(this + ": Closing");
			// Cancels the token that Process awaits on. The pending read then ends with
			// OperationCanceledException, and Process closes the TcpClient.
			_processLoopCancelToken.CancelAndWait();
			Logger.Info(this + ": Close() complete");
		}

		#region Message Processing

		/// <summary>Main message processing loop for client connection</summary>
		/// <returns>Task{bool}.</returns>
		public async Task<bool> Process()
		{
			// Configure the socket
			SocketUtility.SetSocketKeepAlive(_client.Client);

			// Setup the network stream
			_networkStream = new NetworkStream(_client.Client);
			// With no read timeout, the loop waits for data indefinitely. It ends only on a
			// zero-byte read, an exception or cancellation.
			_networkStream.ReadTimeout = System.Threading.Timeout.Infinite;

			// The loop runs only while the state is SocketOpen. Every path that ends it either
			// changes this value or breaks out.
			ClientConnectionState clientState = ClientConnectionState.SocketOpen;
			// Bytes of a message whose end has not arrived yet
			var received = new List<byte>();

			// Each pass does one socket read, then extracts as many complete messages as the
			// buffered bytes allow.
			while (clientState == ClientConnectionState.SocketOpen)
			{
				// A fresh buffer is allocated on each pass because the array is later resized and
				// its contents copied into the received list.
				byte[] receiveBuffer = new byte[16384]; //Some randomly picked size

				try
				{
					// The read itself cannot be cancelled, so WithCancellation lets Close end the
					// await even when no data ever arrives.
					var readTask = _networkStream.ReadAsync(receiveBuffer, 0, receiveBuffer.Length);
					await readTask.WithCancellation(_processLoopCancelToken.Token);

					// Throw an exception if cancellation is requested
					_processLoopCancelToken.Token.ThrowIfCancellationRequested();

					// ReadAsync returns 0 only when the remote side has closed the connection.
					if (readTask.Result > 0) // if there is data to read:
					{
						// Trims the buffer to the bytes actually read, so that only those bytes
						// are appended. For example, a 300-byte read turns the 16384-byte array
						// into 300 bytes.
						Array.Resize(ref receiveBuffer, readTask.Result);
						received.AddRange(receiveBuffer);

						// Message.TryTake pulls complete messages out of the accumulated bytes.
						// The loop repeats so that several messages that arrived in one read are
						// all handled before the next read.
						while (Message.TryTake(received, out MessageBase message))
						{
							if (message != null)
							{
								ProcessClientMessage(message);
							}
							else
							{
								// A null message means TryTake found a complete frame that could
								// not be turned into a MessageBase. The frame is logged and the
								// loop moves on to the next one.
								Logger.Error("Unable to deserialize message (length=" + receiveBuffer.Length + "). Ignoring!");
							}
						}
					}
					else // if not, socket is dead, we exit the loop
					{
						// Ending the loop here does not close _client, because that step runs only
						// when cancellation was requested.
						clientState = ClientConnectionState.SocketClosedByRemoteHost;
					}
				}
				catch (OperationCanceledException)
				{
					// Exit the loop, cancellation was called from another thread
					break;
				}
				catch (SocketException ex)
				{
					// Socket and timeout errors are only logged. The loop stays in SocketOpen and
					// tries another read.
					Logger.Error(ex.Message);
				}
				catch (TimeoutException ex)
				{
					Logger.Error(ex.Message);
				}
				catch (IOException ex)
				{
					// IO and disposal errors mean the stream can no longer be used, so the loop
					// ends and the state is marked as closed by the remote host.
					Logger.Error(this + ": Process() io exception. Ending Process(). Exception=" + ex.Message);
					clientState = ClientConnectionState.SocketClosedByRemoteHost;
					break;
				}
				catch (ObjectDisposedException ex)
				{
					Logger.Error(ex.Message);
					Logger.Error(this + ": Process() object disposed exception. Ending Process()");
					clientState = ClientConnectionState.SocketClosedByRemoteHost;
					break;
				}
			}

			Logger.Debug(this + ": Process() loop ending. ClientState=" + clientState);

			// If client requested cancel, cleanup thread
			if (_processLoopCancelToken.IsCancellationRequested)
			{
				// Only a cancellation from Close closes the TcpClient here. Other ways of leaving
				// the loop leave closing the client to the owner.
				_client.Close();
			}

			// Cleanup
			_processLoopCancelToken.Dispose();
			// Setting the field to null marks the loop as finished.
			_processLoopCancelToken = null;

			// The result is true on every exit path. Callers learn why the loop ended from
			// ConnectionCloseReason and the logs, not from this value.
			return true;
		}

		/// <summary>
		/// Processes the client message.
		/// </summary>
		/// <param name="message">The message.</param>
		private async void ProcessClientMessage(MessageBase message)
		{
			// Runs before dispatch so that Application, and therefore ToString in later log lines,
			// already reflects this message.
			UpdateApplication(message);
			ClientServiceMessageEventArgs messageArgs = new ClientServiceMessageEventArgs(this, message);
			// The order of this chain matters. Every known type is tested before the final branch,
			// which forwards anything left over to Atlas.
			if (message is ChangeNetworkSettingsRequest)
			{
				// This request requires administrator privilege
				Logger.Info("Processing ChangeNetworkSettingsRequest");
				// Without administrator rights, the client gets an error InfoMessage and the event
				// is not raised.
				if (!UtilityManager.IsAdmin())
				{
					Logger.Error(" Request denied - Not admin");
					Send(new InfoMessage(InfoMessage.MessageType.Error, InfoMessage.MessageString.AdminError));
				}
				else
				{
					// The "applied" InfoMessage is sent right after the event handlers return, so
					// it reports that the handlers ran.
					ChangeNetworkSettingsMessageReceived?.Invoke(this, messageArgs);
					Send(new InfoMessage(InfoMessage.MessageType.Information, InfoMessage.MessageString.NetworkSettingsApplied));
				}
			}
			else if (message is InformationRequest)
			{
				Logger.Info("Processing InformationRequest");
				ClientMetadata clientMetaData = new ClientMetadata(_settings);
				// The tuple from the host delegate supplies both the licensing fields and the
				// hardware device type of the response.
				var (deviceType, licensedProductName, hardwareDeviceType) = GetDeviceLicense();
				InformationResponse informationResponse = new InformationResponse
				{
					TiProSerialNumber = _hardwareSerialNumber,
					CSoftVersion = clientMetaData.CSoftVersion,
					CSoftServiceVersion = clientMetaData.CSoftServiceVersion,
					ImageVersion = DeviceImage.GetVersion(),
					DesignFile = _settings.LaunchSettings.DefaultFile,
					NetworkSettings = new Cyvavex.CAS.Common.Network.NetworkSettings()
					{
						AdapterInterfaces = GetNetworkAdapters.Invoke(),
						PositionName = _settings.HardwareSettings.NetworkSettings.PositionName,
						PrimaryAdapterName = _settings.HardwareSettings.NetworkSettings.PrimaryAdapterName,
					},
					DeviceType = deviceType,
					HardwareDeviceType = hardwareDeviceType,

					LicensedProductName = licensedProductName,
					ConsoleConnected = GetConsoleConnectionState(),
					DiskInformationList = GetDiskInformation(),
					CMSConnection = new CMSConnectionConfigurationModel
					{
						ConnectToCMS = _settings.CmsConnectionSettings.ConnectToCMS,
						Address = _settings.CmsConnectionSettings.ConnectionIP,
						AtlasPort = _settings.CmsConnectionSettings.AtlasPort,
					},
					LaunchInformation = new LauncherInformationModel
					{
						UseCMSDesignManagement = _settings.LaunchSettings.UseCMSDesignManagement,
						LoginMechanism = _settings.LaunchSettings.LoginBehavior,
						AutoLoginUsername = _settings.LaunchSettings.Username,
						ShowLocalDesigns = _settings.LaunchSettings.ShowLocalDesigns,
						FailoverBehavior = (Cyvavex.CAS.Common.Utilities.Definitions.FailoverBehaviorSetting)_settings.LaunchSettings.FailOverBehaviorSetting,
					}
				};

				// Safely load the design file
				if (File.Exists(_settings.LaunchSettings.DefaultFile))
				{
					// The design file is read fully into memory, so the reader works on a copy
					// instead of holding the file open.
					using (MemoryStream stream = new MemoryStream(File.ReadAllBytes(_settings.LaunchSettings.DefaultFile)))
					{
						// The file's last write time is what is reported as the design creation
						// date.
						informationResponse.DesignCreationDate = File.GetLastWriteTime(_settings.LaunchSettings.DefaultFile).ToString();
						var reader = new CSoftDesignReader(stream);
						// Formats the version as hex with at least two digits. For example, 5
						// becomes "0x05" and 300 becomes "0x12C".
						informationResponse.DesignFileVersion = "0x" + reader.FileVersion.ToString("X2");
					}
				}

				Send(informationResponse);
			}
			else if (message is ResetUsernamePassword)
			{
				Logger.Info("Processing ResetUsernamePassword");
				// Sets the TSM credentials to fixed values, replies to the client first, and then
				// saves the whole settings object to the config file.
				_settings.TsmConnectionSettings.Username = "admin";
				_settings.TsmConnectionSettings.Password = "admin";
				Send(new InfoMessage(InfoMessage.MessageType.Information, InfoMessage.MessageString.TsmCredentialReset));
				ConfigWriter.WriteConfiguration(_settings);
			}
			else if (message is RestartRequest)
			{
				Logger.Info("Processing RestartRequest");
				// The console is closed first and the launcher is refreshed second, so the
				// launcher starts against a stopped console.
				CloseConsoleApplication?.Invoke(this, messageArgs);
				StartOrRefreshConsoleLauncher?.Invoke(this, messageArgs);
			}
			else if (message is StartConsoleConfigurationRequest)
			{
				Logger.Info("Processing StartConsoleConfigurationRequest");
				StartConsoleConfigurationToolRequestReceived?.Invoke(this, messageArgs);
			}
			else if (message is DeviceShutdownRequest)
			{
				Logger.Info("Processing DeviceShutdownRequest");
				// These device-action events are invoked without a null check, so handlers must be
				// attached before such requests can arrive.
				ShutdownDevice(this, null);
			}
			else if (message is DeviceRestartRequest)
			{
				Logger.Info("Processing DeviceRestartRequest");
				RestartDevice(this, null);
			}
			else if (message is DiskCleanupRequest)
			{
				Logger.Info("Processing DiskCleanup");
				DiskCleanup(this, null);
			}
			else if (message is LaunchTouchscreenCalibrationRequest)
			{
				Logger.Info("Processing LaunchTouchscreenCalibrationRequest");
				LaunchTouchscreenCalibration(this, null);
			}
			else if (message is ShutdownResponse)
			{
				Logger.Info("Processing ShutdownResponse");
				ShutdownResponseReceived(this, messageArgs);
			}
			else if (message is LogoutMessage)
			{
				Logger.Info("Processing LogoutMessage");
				// Logging out cancels both subscriptions. The client is then told to shut down
				// with a console restart, and the launcher is refreshed.
				SubscribedToAtlasConnectionStateChangedEvents = false;
				SubscribedToHardwareKeyEvents = false;
				Send(new ShutdownRequest(CsoftRestartBehavior.RestartConsole));
				StartOrRefreshConsoleLauncher?.Invoke(this, messageArgs);
			}
			else if (message is UpdateHostRequest)
			{
				Logger.Info("Processing UpdateHostRequest");
				UpdateHostMessageReceived(this, messageArgs);
			}
			#region Launcher messages
			else if (message is LauncherConfigurationRequest)
			{
				Logger.Info("Processing LauncherConfigurationRequest");

				List<string> roleList = new List<string>();
				List<string> usersInSoleRole = new List<string>();

				// Roles are fetched only when CMS design management is on, touch (PIN) login is
				// selected and Atlas is connected. Otherwise roleList stays empty.
				if (_settings.LaunchSettings.UseCMSDesignManagement && _settings.LaunchSettings.LoginBehavior == LoginOption.TouchLogin && GetAtlasConnectionState())
				{
					// Get RoleList
					Logger.Debug("Retrieving RoleList from CMS-Atlas..");
					// This suspends the handler until Atlas answers. The response is cast directly
					// to a list of role names.
					object obj = await SendMessageToAtlasAndGetResponse(this, new RoleListRequest());
					if (obj != null)
					{
						roleList = (List<string>)obj;
						// If there is only a single Role, get the UsersByRole - need the results in the followup response
						if (roleList.Count == 1)
						{
							// With exactly one role, the launcher can skip role selection. The
							// users of that role are fetched now and sent as UsersInRole, and
							// SelectedRole is set to it.
							object objUsersByRole = await SendMessageToAtlasAndGetResponse(this, new UsersByRoleRequest(roleList[0]));
							usersInSoleRole = (List<string>)objUsersByRole;
						}
					}
				}

				// When no roles were fetched, or more than one, SelectedRole below is an empty
				// string and UsersInRole stays empty.
				ClientMetadata clientMetaData = new ClientMetadata(_settings);
				var (deviceType, licensedProductName, hardwareDeviceType) = GetDeviceLicense();
				LauncherConfigurationResponse response = new LauncherConfigurationResponse
				{
					Model = new LauncherConfigurationModel()
					{
						ShowLocalDesigns = _settings.LaunchSettings.ShowLocalDesigns,
						CMSLaunchSettings = new LauncherConfigurationModel.CMSLauncherSettings()
						{
							Enabled = _settings.LaunchSettings.UseCMSDesignManagement,
							Login = _settings.LaunchSettings.LoginBehavior,
							AutoLogin = new LauncherConfigurationModel.CMSLauncherSettings.AutoLoginSettings()
							{
								Username = _settings.LaunchSettings.Username,
								Password = _settings.LaunchSettings.Password,
							},
							RoleAndPIN = new LauncherConfigurationModel.CMSLauncherSettings.RoleAndPINSettings()
							{
								RoleList = roleList,
								SelectedRole = (roleList.Count == 1) ? roleList[0] : "",
								UsersInRole = usersInSoleRole,
							},
							FailoverBehavior = (Cyvavex.CAS.Common.Utilities.Definitions.FailoverBehaviorSetting)_settings.LaunchSettings.FailOverBehaviorSetting,
							LastLaunchedDesign = _settings.LaunchSettings.LastLaunchedFile
						},
						ConnectToCMSAtlas = _settings.CmsConnectionSettings.ConnectToCMS,
						ConnectedToCMSAtlas = GetAtlasConnectionState(),
						CSoftVersion = clientMetaData.CSoftVersion,
						HardwareDeviceType = hardwareDeviceType
					}
				};

				Logger.Debug("Sending LauncherConfigurationResponse");
				// The configuration response is always sent first. Any design list that follows
				// depends on CMS settings and Atlas state.
				Send(response);

				// The CMS branch applies only when CMS is enabled, an IP is set and design
				// management is on. When Atlas is connected, this handler sends no design list at
				// all.
				if (_settings.CmsConnectionSettings.ConnectToCMS && !string.IsNullOrEmpty(_settings.CmsConnectionSettings.ConnectionIP) && _settings.LaunchSettings.UseCMSDesignManagement)
				{
					if (!GetAtlasConnectionState())
					{
						// Pauses between the configuration response and the design list so the
						// device reads them as two separate messages.
						Thread.Sleep(20); // Verified required to allow TCP loop appropriate timing between different message types
						DesignListMessage failoverDesigns = new DesignListMessage() { Designs = new List<DesignResponseEntry>() };
						// FailOverToLast offers only the last launched design, and
						// FailOverToRecent offers the whole recent list. Any other setting sends
						// an empty failover list, which Send may still fill with recent designs.
						if ((Cyvavex.CAS.Common.Utilities.Definitions.FailoverBehaviorSetting)_settings.LaunchSettings.FailOverBehaviorSetting == Cyvavex.CAS.Common.Utilities.Definitions.FailoverBehaviorSetting.FailOverToLast)
						{
							// Read the settings.config file to get the last connected-to Design
							ConfigReader.RereadConfiguration(ref _settings);
							// The settings are reread from disk first, so a LastLaunchedFile saved
							// since startup is the one offered.
							if (!string.IsNullOrEmpty(_settings.LaunchSettings.LastLaunchedFile))
							{
								failoverDesigns.Designs.Add(new DesignResponseEntry()
								{
									DesignName = Path.GetFileNameWithoutExtension(_settings.LaunchSettings.LastLaunchedFile),
									FileName = _settings.LaunchSettings.LastLaunchedFile,
									Timestamp = File.GetLastWriteTime(_settings.LaunchSettings.LastLaunchedFile).ToString()
								});
							}
						}
						else if ((Cyvavex.CAS.Common.Utilities.Definitions.FailoverBehaviorSetting)_settings.LaunchSettings.FailOverBehaviorSetting == Cyvavex.CAS.Common.Utilities.Definitions.FailoverBehaviorSetting.FailOverToRecent)
						{
							// Get the list of recent designs this device has connected to
							failoverDesigns.Designs.AddRange(_recentDesigns.GetList());
						}

						// Send adds recent designs to this list again when ShowLocalDesigns is on,
						// then removes duplicates by file name.
						Thread.Sleep(20); // Verified required to allow TCP loop appropriate timing between different message types
						Logger.Debug("Sending DesignListMessage (failover)");
						Send(failoverDesigns);
					}
				}
				else
				{
					Thread.Sleep(20); // Verified required to allow TCP loop appropriate timing between different message types
					Logger.Debug("Sending DesignListMessage (local)");
					// The message starts with no designs of its own. Send fills it with recent
					// designs when ShowLocalDesigns is set.
					Send(new DesignListMessage()); // This gets handled by our own Send() method to append the correct additional designs
				}
			}
			#endregion Launcher messages
			else if (message is LoginMessage)
			{
				// The is-check above already matched this type, so the cast succeeds. The null
				// test is only a guard.
				LoginMessage loginMessage = message as LoginMessage;
				if (loginMessage != null)
				{
					Logger.Info($"Processing {loginMessage}");
					// Uses the same three CMS conditions as the launcher branch. A CMS login goes
					// to Atlas, and a local one gets a design list straight away.
					if (_settings.CmsConnectionSettings.ConnectToCMS && !string.IsNullOrEmpty(_settings.CmsConnectionSettings.ConnectionIP) && _settings.LaunchSettings.UseCMSDesignManagement)
					{
						if (GetAtlasConnectionState())
						{
							Logger.Info("Sending LoginMessage to Atlas");
							SendMessageToAtlas?.Invoke(this, new ClientServiceMessageEventArgs(this,
								new Cyvavex.CAS.Common.Messages.Atlas.LoginMessage()
								{
									Username = loginMessage.Username,
									AuthorizationToken = loginMessage.AuthorizationToken,
									AuthorizationTokenType = _settings.LaunchSettings.LoginBehavior == LoginOption.TouchLogin
															 ? Cyvavex.CAS.Common.Messages.Atlas.LoginMessage.AuthorizationMethod.PIN
															 : Cyvavex.CAS.Common.Messages.Atlas.LoginMessage.AuthorizationMethod.Password
								}));
						}
						else
						{
							// Send notices the ConnectionFailure result, waits briefly and then
							// sends the failover design list itself.
							Send(new LoginResponse(AtlasLoginStatus.ConnectionFailure)); // Send the failover design list ourselves to ensure that we don't send an empty list
						}
					}
					else if (_settings.LaunchSettings.ShowLocalDesigns)
					{
						// With CMS off and local designs hidden, a login produces no reply from
						// this handler.
						Thread.Sleep(20); // Verified required to allow TCP loop appropriate timing between different message types
						Logger.Debug("Sending DesignListMessage (local)");
						Send(new DesignListMessage());
					}
				}
			}
			else if (message is DesignRequestMessage)
			{
				DesignRequestMessage designRequest = message as DesignRequestMessage;
				Logger.Info("Processing {0}", designRequest);

				// Case 0) Empty file name. Our client team wants us to just launch the console
				if (string.IsNullOrEmpty(designRequest.FileName))
				{
					// Send also records ConsoleLauncherSuccessfulLaunch as the close reason
					// because the result is Success.
					Send(new DesignResponse() { Result = DesignResponse.DesignResult.Success });
					StartOrRestartConsoleApplication?.Invoke(this, new RestartMessageEventArgs() { RestartBehavior = CsoftRestartBehavior.RestartConsole });
				}
				// Case 1) Local file that exists
				else if (File.Exists(designRequest.FileName))
				{
					// Check to see if this is a CAB-extracted designRequest
					string processFileName = designRequest.FileName;
					// .tda files are extracted first, and from here on the extracted path replaces
					// the requested name for launch, reply and recent list.
					if (processFileName.EndsWith(".tda"))
					{
						// Extract the file
						DesignFileManager manager = new DesignFileManager(processFileName);
						processFileName = manager.ExtractTdaFile();
					}

					// If this design is NOT the last connected in failover situation, add the design to the list of recent designs
					if (!((designRequest.FileName == _settings.LaunchSettings.LastLaunchedFile)
						&& (Cyvavex.CAS.Common.Utilities.Definitions.FailoverBehaviorSetting)_settings.LaunchSettings.FailOverBehaviorSetting == Cyvavex.CAS.Common.Utilities.Definitions.FailoverBehaviorSetting.FailOverToLast
						&& _settings.CmsConnectionSettings.ConnectToCMS
						&& !string.IsNullOrEmpty(_settings.CmsConnectionSettings.ConnectionIP)
						&& _settings.LaunchSettings.UseCMSDesignManagement
						&& !GetAtlasConnectionState()))
					{
						// The design is skipped for the recent list only in the failover-to-last
						// case: the requested file equals LastLaunchedFile, FailOverToLast is set,
						// CMS is fully configured and Atlas is disconnected. Settings are saved
						// only when Add reports true.
						if (_recentDesigns.Add(processFileName))
						{
							// As a successful, non-failover connection, save the list of connected designs for failover use.
							ConfigWriter.WriteConfiguration(_settings);
						}
					}

					// Set before the reply so the reason is already in place if the launcher
					// disconnects as soon as it receives the response.
					ConnectionCloseReason = ClientService.ClientApplicationDisconnectionReason.ConsoleLauncherSuccessfulLaunch;
					Send(new DesignResponse() { Result = DesignResponse.DesignResult.Success, FileName = processFileName });
					StartOrRestartConsoleApplication?.Invoke(this, new RestartMessageEventArgs()
					{
						DesignPath = processFileName,
						RestartBehavior = CsoftRestartBehavior.RestartConsole,
					});
				}
				// Case 2) CMS file (cannot tell on CADMIN side if it exists or not - we need to ask CMS and wait for the response)
				else if (designRequest.FileName.EndsWith(".tda"))
				{
					// A .tda name that is not found locally is treated as a CMS design. Atlas is
					// expected to answer, and nothing is sent back to the client when Atlas is
					// down.
					if (GetAtlasConnectionState())
					{
						SendMessageToAtlas?.Invoke(this, messageArgs);
					}
					else
					{
						Logger.Info("Failure: CMS Design requested, but not connected. Unable to handle request");
					}
				}
				// Case 3) File doesn't exist
				else
				{
					// Any other missing file gets a LocalFileDoesNotExist response that echoes the
					// requested name.
					Send(new DesignResponse() { Result = DesignResponse.DesignResult.LocalFileDoesNotExist, FileName = designRequest.FileName });
				}
			}
			else if (message is UsersByRoleRequest)
			{
				var usersByRoleRequest = message as UsersByRoleRequest;
				Logger.Info("Processing UsersByRoleRequest { Role=" + usersByRoleRequest.Role + "}");

				// Like other Atlas-bound requests, this is dropped with only a log line when Atlas
				// is down, and the client gets no reply.
				if (GetAtlasConnectionState())
				{
					Logger.Info("Forwarding UsersByRoleRequest to Atlas");
					SendMessageToAtlas?.Invoke(this, messageArgs);
				}
				else
				{
					Logger.Info("Failure: UsersByRole requested, but not connected. Unable to handle request");
				}
			}
			#region CADMIN messages
			else if (message is PositionConfigurationRequest)
			{
				Logger.Info("Processing PositionConfigurationRequest");
				// This builds a snapshot of the current settings and adapters. It has no side
				// effects besides the network-adapter delegate call.
				PositionConfigurationResponse response = new PositionConfigurationResponse
				{
					Model = new PositionConfigurationModel
					{
						CMS = new CMSConnectionConfigurationModel
						{
							ConnectToCMS = _settings.CmsConnectionSettings.ConnectToCMS,
							Address = _settings.CmsConnectionSettings.ConnectionIP,
							AtlasPort = _settings.CmsConnectionSettings.AtlasPort,
						},

						Directory = new DirectoryConfigurationModel
						{
							AudioRecordingDirectory = _settings.DefaultDirectorySettings.AudioRecordingDirectory,
							GpsDirectory = _settings.DefaultDirectorySettings.GpsDirectory,
							ImageDirectory = _settings.DefaultDirectorySettings.ImageDirectory,
							SoundsDirectory = _settings.DefaultDirectorySettings.SoundsDirectory,
							CrossmutePath = _settings.DefaultDirectorySettings.CrossmutePath,
							CrossmuteFileContents = _settings.DefaultDirectorySettings.CrossmuteFileContents
						},

						Launch = new LauncherConfigurationModel
						{
							ShowLocalDesigns = _settings.LaunchSettings.ShowLocalDesigns,
							CMSLaunchSettings = new LauncherConfigurationModel.CMSLauncherSettings
							{
								Enabled = _settings.LaunchSettings.UseCMSDesignManagement,
								Login = _settings.LaunchSettings.LoginBehavior,
								AutoLogin = new LauncherConfigurationModel.CMSLauncherSettings.AutoLoginSettings
								{
									Username = _settings.LaunchSettings.Username,
									Password = _settings.LaunchSettings.Password,
								},

								FailoverBehavior = (Cyvavex.CAS.Common.Utilities.Definitions.FailoverBehaviorSetting)_settings.LaunchSettings.FailOverBehaviorSetting,
							},
						},

						Hardware = new HardwareConfigurationModel()
						{
							Network = new Cyvavex.CAS.Common.Network.NetworkSettings()
							{
								AdapterInterfaces = GetNetworkAdapters(),
								PositionName = _settings.HardwareSettings.NetworkSettings.PositionName,
								PrimaryAdapterName = _settings.HardwareSettings.NetworkSettings.PrimaryAdapterName,
							},
						},

						TSM = new TSMConfigurationModel
						{
							PingMulticast = _settings.TsmConnectionSettings.PingMcastIP,
							PingPort = _settings.TsmConnectionSettings.PingPort,
							PingResponseTTL = _settings.TsmConnectionSettings.PingResponseTTL,
							ConfigurationPort = _settings.TsmConnectionSettings.TcpPort,
							Username = _settings.TsmConnectionSettings.Username,
							Password = _settings.TsmConnectionSettings.Password,
						},
					}
				};

				Logger.Debug("Sending PositionConfigurationResponse");
				Send(response);
			}
			else if (message is ChangePositionConfigurationRequest)
			{
				Logger.Info("Processing ChangePositionConfigurationRequest");

				// CopyValidParameters copies the acceptable values from the request model into
				// _settings and reports whether anything changed.
				ConfigurationUpdatedEventArgs configurationUpdatedEventArgs = _settings.CopyValidParameters((message as ChangePositionConfigurationRequest).Model);

				// The config file is written only when something changed, so a request that
				// changes nothing causes no disk write.
				if (configurationUpdatedEventArgs.SettingsChanged)
				{
					// Save these settings out to the config file for persistence across reboots:
					ConfigWriter.WriteConfiguration(_settings);
				}

				// Listeners receive the same args either way and can check SettingsChanged
				// themselves.
				ConfigurationUpdated?.Invoke(this, configurationUpdatedEventArgs);
			}
			else if (message is ConnectionStateSubscriptionRequest)
			{
				ConnectionStateSubscriptionRequest ascr = message as ConnectionStateSubscriptionRequest;
				Logger.Info($"Processing {ascr}");
				// Only the Atlas target is handled. For any other target, the subscription flag
				// stays as it was and no update is sent.
				if (ascr.Target == ConnectionStateSubscriptionTarget.Atlas)
				{
					SubscribedToAtlasConnectionStateChangedEvents = true;
					// The state stays NotConfigured unless CMS is enabled, an IP is set and the
					// port is non-zero. In that case it becomes Connected or Connecting from the
					// live Atlas state.
					ConnectionState state = ConnectionState.NotConfigured;
					// Remote Atlas connecton state goes here:
					if (_settings.CmsConnectionSettings.ConnectToCMS && !string.IsNullOrEmpty(_settings.CmsConnectionSettings.ConnectionIP) && (_settings.CmsConnectionSettings.AtlasPort != 0))
					{
						state = GetAtlasConnectionState() ? ConnectionState.Connected : ConnectionState.Connecting;
					}
					Send(new ConnectionStateUpdate() { Target = ConnectionStateSubscriptionTarget.Atlas, State = state });
				}
				else
				{
					Logger.Debug("Unexpected ConnectionStateRequest target. Ignoring message");
				}
			}
			else if (message is HardwareKeyEventSubscriptionRequest)
			{
				HardwareKeyEventSubscriptionRequest hkess = message as HardwareKeyEventSubscriptionRequest;
				Logger.Info($"Processing {hkess}");
				// The flag follows Active, so the same request type turns hardware-key event
				// delivery on and off.
				SubscribedToHardwareKeyEvents = hkess.Active;
			}
			#endregion CADMIN messages
			#region Pass to Atlas
			// With the CADMIN messages handled above, all other just pass onto Atlas
			// All Pass-To-Atlas messages must be ignored if Atlas connection is not available
			else if (!(message is RestartResponse))
			{
				// Everything not matched above, except RestartResponse, is forwarded to Atlas or
				// dropped with a log line. A RestartResponse is only used to reset Application.
				if (GetAtlasConnectionState())
				{
					Logger.Info("Forwarding message to Atlas: " + message.ToString());
					SendMessageToAtlas?.Invoke(this, messageArgs);
				}
				else
				{
					Logger.Info("Failure: Unable to forward message {" + message.ToString() + "} to Atlas (not connected)");
				}
			}
			#endregion
		}

		/// <summary>
		/// Maps message types to the client application that sends them. Types not listed here
		/// leave Application unchanged, and RestartResponse resets it to Unknown.
		/// </summary>
		private void UpdateApplication(MessageBase message)
		{
			// Unknown application 
			if (message is RestartResponse)
			{
				Application = ClientApplication.Unknown;
			}
			// Console application 
			else if (message is ChangeNetworkSettingsRequest || message is InformationRequest)
			{
				Application = ClientApplication.CSoft;
			}
			// Console laucher application 
			else if (message is LauncherConfigurationRequest || message is LoginMessage || message is DesignRequestMessage)
			{
				Application = ClientApplication.ConsoleLauncher;
			}
			// Console configuration application 
			else if (message is PositionConfigurationRequest || message is ChangePositionConfigurationRequest)
			{
				Application = ClientApplication.ConsoleConfiguration;
			}
			// Unknown application 
		}

		#endregion

		/// <summary>Sends the failover design list.</summary>
		private void SendFailoverDesignList()
		{
			// Called only from Send after a LoginResponse with ConnectionFailure. Its output then
			// goes through Send, where recent designs may be merged in.
			DesignListMessage failoverDesigns = new DesignListMessage() { Designs = new List<DesignResponseEntry>() };
			// The failover setting is cast to the shared enum. Settings other than the two handled
			// here send an empty list.
			if ((Cyvavex.CAS.Common.Utilities.Definitions.FailoverBehaviorSetting)_settings.LaunchSettings.FailOverBehaviorSetting == Cyvavex.CAS.Common.Utilities.Definitions.FailoverBehaviorSetting.FailOverToLast)
			{
				// Read the settings.config file to get the last connected-to Design
				ConfigReader.RereadConfiguration(ref _settings);
				// An empty LastLaunchedFile after the reread means nothing is offered under
				// FailOverToLast.
				if (!string.IsNullOrEmpty(_settings.LaunchSettings.LastLaunchedFile))
				{
					failoverDesigns.Designs.Add(new DesignResponseEntry()
					{
						DesignName = Path.GetFileNameWithoutExtension(_settings.LaunchSettings.LastLaunchedFile),
						FileName = _settings.LaunchSettings.LastLaunchedFile,
						Timestamp = File.GetLastWriteTime(_settings.LaunchSettings.LastLaunchedFile).ToString()
					});
				}
			}
			else if ((Cyvavex.CAS.Common.Utilities.Definitions.FailoverBehaviorSetting)_settings.LaunchSettings.FailOverBehaviorSetting == Cyvavex.CAS.Common.Utilities.Definitions.FailoverBehaviorSetting.FailOverToRecent)
			{
				// Get the list of recent designs this device has connected to
				failoverDesigns.Designs.AddRange(_recentDesigns.GetList());
			}

			Logger.Debug("Sending DesignListMessage (failover)");
			Send(failoverDesigns);
		}

		/// <summary>
		/// Sends the message.
		/// </summary>
		/// <param name="messageBase">The message.</param>
		public void Send(MessageBase messageBase)
		{
			// Some message types are changed or recorded before serialization. Every reply in this
			// class goes through this point.
			if (messageBase is DesignListMessage)
			{
				DesignListMessage designListMessage = messageBase as DesignListMessage;
				// The recent designs are added after the existing entries. Grouping by FileName
				// and keeping the first entry lets an entry already in the list win over a
				// recent-design entry. For example, [A, B] plus recent [B, C] gives A, B, C, with
				// B taken from the original list.
				if (_settings.LaunchSettings.ShowLocalDesigns)
				{
					// If recent designs are turned on, add them the CMS design list
					designListMessage.Designs.AddRange(_recentDesigns.GetList());

					// Eliminate duplicates
					designListMessage.Designs = designListMessage.Designs.GroupBy(design => design.FileName).Select(name => name.First()).ToList();
				}
			}
			else if (messageBase is DesignResponse && (messageBase as DesignResponse).Result == DesignResponse.DesignResult.Success)
			{
				// This makes every successful DesignResponse mark the launcher hand-off, including
				// the empty-filename case that sets no reason itself.
				ConnectionCloseReason = ClientService.ClientApplicationDisconnectionReason.ConsoleLauncherSuccessfulLaunch;
			}

			Logger.Info(this + ": Sending message { " + messageBase.ToString() + " }");
			// The message is wrapped before serialization, which adds the framing that the
			// receiver's Message.TryTake relies on.
			Message message = new Message(messageBase);
			using (MemoryStream memStream = new MemoryStream())
			{
				message.Serialize(memStream);
				// GetBuffer can return an array larger than the data, so only Length bytes are
				// written.
				Send(memStream.GetBuffer(), (int)memStream.Length);
			}

			// When the LoginResponse reports a CMS connection error, the failover design list follows it
			// We need a short delay after that LoginResponse to allow the Device-side to branch correctly and consume the next message (DesignList)
			// Otherwise both get consumed together, and we are unable to correctly display the Design ListView
			// Found through testing!
			LoginResponse loginResponse = messageBase as LoginResponse;
			// Placed after the write, so the LoginResponse is sent before the failover list and
			// kept apart from it by the pause.
			if (loginResponse != null && loginResponse.Result == AtlasLoginStatus.ConnectionFailure)
			{
				Thread.Sleep(20);
				// Goes back through Send, so the failover DesignListMessage also gets the
				// recent-design merge.
				SendFailoverDesignList();
			}
		}

		/// <summary>
		/// Sends the specified data.
		/// </summary>
		/// <param name="data">The data.</param>
		/// <param name="dataLength">Length of the data.</param>
		internal void Send(byte[] data, int dataLength)
		{
			// A write failure closes this connection by cancelling the read loop instead of
			// letting the exception reach the caller.
			try
			{
				// Holding the lock keeps each serialized message contiguous on the stream when
				// several threads send at once.
				lock (_socketLock)
				{
					if (_networkStream != null)
					{
						_networkStream.Write(data, 0, dataLength);
					}
				}
			}
			catch (ObjectDisposedException socketException)
			{
				// Close cancels and waits on the read loop's token, which ends Process and closes
				// the TcpClient.
				Logger.Error(ToString() + " exception. Message= " + socketException.Message);
				Close();
			}
			catch (NotSupportedException ex)
			{
				Logger.Error(ToString() + " exception. Message= " + ex.Message);
				Close();
			}
			catch (IOException socketException)
			{
				Logger.Error(ToString() + " exception. Message= " + socketException.Message);
				Close();
			}
		}

		/// <summary>Returns a <see cref="System.String" /> that represents this instance.</summary>
		/// <returns>A <see cref="System.String" /> that represents this instance.</returns>
		public override string ToString()
		{
			// Used as the prefix of this class's log lines. Application shows whatever
			// UpdateApplication last assigned, and Unknown can mean the client has not been
			// identified yet.
			return "Client{EP=" + _client.Client?.RemoteEndPoint + ", App=" + Application.ToString() + "}";
		}
	}
}
