/*
 * Runs the TCP side of the TSM service. Start makes a certificate from the serial number, then
 * runs a TcpSocketManager that calls HandleIncomingConnection for each connection.
 * HandleClientConnected mirrors the manager's Clients collection into _clients, creating one
 * TSMClient per new TcpClient and copying this server's delegates and event handlers onto it.
 * HandleIncomingConnection finds that TSMClient by remote endpoint and awaits its Process; the
 * result tells the manager whether the connection was dropped. Delegates and event subscriptions
 * must be in place before clients connect, because each TSMClient copies them when created.
 */
using static ConsoleAdministratorService.Microservices.TSMService;
using ConsoleAdministratorService.Security;
using ConsoleAdministratorService.Utilities;
using NLog;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using static ConsoleAdministratorService.Network.TSM.TSMClient;
using ConsoleAdministratorService.Configuration;
using Cyvavex.CAS.Common.Messages.Common;
using Cyvavex.CAS.Common.Messages.Tsm;
using Cyvavex.CAS.Common.Messages.Tsm.Model;

namespace ConsoleAdministratorService.Network.TSM
{
	internal class TSMServer
	{
		internal TcpSocketManager _tcpInterfacer;
		/// <summary>
		/// One TSMClient per accepted connection, found by remote endpoint; every read and change
		/// of this list happens under a lock on it.
		/// </summary>
		private readonly List<TSMClient> _clients = new List<TSMClient>(2);
		private readonly UtilityManager _utility;
		private readonly CSoftClientSettings _settings;
		private X509Certificate _certificate;
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
		
		internal LicenseSupportsRemoteManagementDelegate LicenseSupportsRemoteManagement;
		internal GetNetworkSettingsDelegate GetNetworkInfo { private get; set; }
		internal GetAudioSettingsDelegate GetAudioSettings { private get; set; }
		internal GetLicenseSettingsDelegate GetLicenseInfo { private get; set; }
		internal StringDelegate GetSerialNumber { private get; set; }

		internal event EventHandler IdentifyMessageReceived;
		internal event EventHandler<PositionConfigurationModel> ConfigurationUpdated;
		internal event EventHandler StartOrRefreshConsoleLauncher;
		internal event EventHandler RestartDevice;
		internal event EventHandler<MessageEventArgs> SendMessageToCSoft;
		internal event EventHandler<TsmReadDesignMessageReceivedEventArgs> ReadTdaMessageReceived;
		internal event EventHandler<TsmDataReceivedEventArgs> TdaDataReceived;
		internal event EventHandler<TsmWriteDesignMessageReceivedEventArgs> WriteTdaMessageReceived;
		internal event EventHandler TdaDataReceiveFinished;
		internal event EventHandler<TsmWriteFirmwareMessageReceivedEventArgs> RemoteInstallationRequestReceived;
		internal event EventHandler<TsmDataReceivedEventArgs> InstallerDataReceived;
		internal event EventHandler InstallerDataReceiveFinished;
		internal event EventHandler<TsmWriteFirmwareMessageReceivedEventArgs> LaunchInstaller;
		internal event EventHandler<LogRequest> SendLog;
		internal GenerateCapabilityRequestMessageDelegate GenerateCapabilityRequestMessage;
		internal ProcessCapabilityResponseMessageDelegate ProcessCapabilityResponse;
		internal GetProductionInfoDelegate GetProductionInfo;
		internal SetProductionInfoDelegate SetProductionInfo;

		internal TSMServer(UtilityManager utility, CSoftClientSettings settings)
		{
			_utility = utility;
			_settings = settings;
		}

		internal void Start()
		{
			IPEndPoint bindEp = new IPEndPoint(
				NetworkInterfaceUtility.GetBindInterfaceIP(_settings.HardwareSettings.NetworkSettings.PrimaryAdapterName),
				_settings.TsmConnectionSettings.TcpPort);
			Logger.Info("TSM microservice TCP Server starting. LocalEP=" + bindEp);

			try
			{
				CertificateManager certMan = new CertificateManager(Logger);
				// GetSerialNumber must be assigned before Start; a null serial number becomes
				// "N/A", so the certificate input is never empty.
				string serialNumber = GetSerialNumber() ?? "N/A";
				_certificate = certMan.GenerateCertificate("ConsoleAdministratorCert", Encoding.UTF8.GetBytes(serialNumber));
			}
			catch (System.Security.Cryptography.CryptographicException exception)
			{
				Logger.Error("Start() Exception: " + exception.Message);
				// Returning here creates no TcpSocketManager, so nothing is accepted and
				// _tcpInterfacer keeps its previous value, which is null on a first start.
				return;
			}

			Logger.Info("Current certificate is valid: {0}", (_certificate != null).ToString());

			_tcpInterfacer = new TcpSocketManager(Logger, HandleIncomingConnection, bindEp);
			// Subscribing before RunServerAsync means even the first connection produces a
			// TSMClient.
			_tcpInterfacer.Clients.CollectionChanged += HandleClientConnected;
			_tcpInterfacer.RunServerAsync();
		}

		internal void Stop()
		{
			Logger.Info("Shutting down TSM microservice");
			if (_tcpInterfacer != null)
			{
				_tcpInterfacer.StopServerAsync();
				// Clients stays locked while every connection is closed and the collection
				// cleared; if Clear raises a Reset notification, HandleClientConnected empties
				// _clients as well.
				lock (_tcpInterfacer.Clients)
				{
					// Closing a connection also ends its client's Process loop
					foreach (var client in _tcpInterfacer.Clients)
						client.Close();
					_tcpInterfacer.Clients.Clear();
				}
			}
		}

		internal void Restart()
		{
			Stop();
			// Same four-second pause as the detection socket's Restart, blocking the caller.
			Thread.Sleep(4000);
			Start();
		}

		internal async Task<bool> HandleIncomingConnection(TcpClient client)
		{
			bool clientDropped = false;

			TSMClient targetClient;
			// The lookup happens under the lock, but Process is awaited outside it, so a long
			// session does not block adds and removes.
			lock (_clients)
				targetClient = _clients.FirstOrDefault(c => c.RemoteEndpoint != null
															&& c.RemoteEndpoint == client.Client.RemoteEndPoint as IPEndPoint);
			if (targetClient != null)
				 clientDropped = await targetClient.Process(_certificate);
			else
			{
				Logger.Warn("HandleReceivedPacket: No client matches " + (client.Client.RemoteEndPoint as IPEndPoint) + ". Closing socket.");
				// A connection with no matching TSMClient, such as one whose creation failed, is
				// reported as dropped so the manager closes it.
				clientDropped = true;
			}

			return clientDropped;
		}

		private void HandleClientConnected(object sender, NotifyCollectionChangedEventArgs e)
		{
			lock (_clients)
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					foreach (TcpClient client in e.NewItems)
					{
						try
						{
							var existingClient =
								_clients.FirstOrDefault(
									c =>
										c.RemoteEndpoint != null &&
										c.RemoteEndpoint == client.Client.RemoteEndPoint as IPEndPoint);
							// A second notification for an endpoint already present is skipped, so
							// the first TSMClient keeps that connection.
							if (existingClient != null)
							{
								Logger.Warn("Client {" + (client.Client.RemoteEndPoint as IPEndPoint) + "} already exists.");
								continue;
							}

							var newClient = new TSMClient(Logger, _utility, _settings, client);
							// Delegates are copied by value: assigning a new delegate to the
							// server later does not change clients already created.
							newClient.LicenseSupportsRemoteManagement = LicenseSupportsRemoteManagement;
							newClient.GetNetworkInterfaces = GetNetworkInfo;
							newClient.GetAudioSettings = GetAudioSettings;
							newClient.GetLicenseInfo = GetLicenseInfo;
							newClient.GetSerialNumber = GetSerialNumber;
							// Adding the server's event to the client's adds the handlers
							// subscribed now; handlers subscribed to the server later never reach
							// this client.
							newClient.IdentifyMessageReceived += IdentifyMessageReceived;
							newClient.ConfigurationUpdated += ConfigurationUpdated;
							newClient.StartOrRefreshConsoleLauncher += StartOrRefreshConsoleLauncher;
							newClient.RestartDevice += RestartDevice;
							newClient.SendMessageToCSoft += SendMessageToCSoft;
							newClient.ReadTdaMessageReceived += ReadTdaMessageReceived;
							newClient.TdaDataReceived += TdaDataReceived;
							newClient.WriteTdaMessageReceived += WriteTdaMessageReceived;
							newClient.TdaDataReceiveFinished += TdaDataReceiveFinished;
							newClient.RemoteInstallationRequestReceived += RemoteInstallationRequestReceived;
							newClient.InstallerDataReceived += InstallerDataReceived;
							newClient.InstallerDataReceiveFinished += InstallerDataReceiveFinished;
							newClient.LaunchInstaller += LaunchInstaller;
							newClient.GenerateCapabilityRequestMessage = GenerateCapabilityRequestMessage;
							newClient.ProcessCapabilityResponse = ProcessCapabilityResponse;
							newClient.GetProductionInfo = GetProductionInfo;
							newClient.SetProductionInfo = SetProductionInfo;
							newClient.SendLog += SendLog;
							_clients.Add(newClient);
						}
						catch (Exception exception)
						{
							// A failure affects only this TcpClient; the loop goes on with the
							// next new item and this one never enters _clients.
							Logger.Error("Exception: {0}", exception.Message);
						}
					}
					break;
				case NotifyCollectionChangedAction.Remove:
					foreach (TcpClient client in e.OldItems)
					{
						// The endpoint is logged only while the underlying socket still exists.
						if (client.Client != null)
						{
							Logger.Info("Client {" + (client.Client.RemoteEndPoint as IPEndPoint) + "} dropped");
						}
						_clients.RemoveAll(c => c.RemoteEndpoint != null &&
												c.RemoteEndpoint == client.Client?.RemoteEndPoint as IPEndPoint);
					}
					break;
				case NotifyCollectionChangedAction.Reset:
					// A Reset drops every TSMClient without closing its connection here.
					_clients.Clear();
					break;
				default:
					// Move and Replace notifications are not acted on.
					Logger.Warn("Unexpected TCPInterfacer action");
					break;
			}
		}
	}
}
