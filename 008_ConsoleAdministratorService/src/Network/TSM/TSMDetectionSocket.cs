/*
 * Answers TSM discovery pings arriving by UDP multicast. ConfigureListenSocket binds the ping
 * port, joins the multicast group on the primary adapter and starts an asynchronous receive.
 * OnDataReceived answers each datagram that starts with "qSystemManager" with the 64-byte message
 * from GetAutoDetectMessage, then starts the next receive. Stop closes the socket, which ends that
 * receive chain. GetPositionName must be assigned before a ping arrives, while GetDeviceLicense
 * may stay null.
 */
using ConsoleAdministratorService.Utilities;
using ICSharpCode.SharpZipLib.Zip;
using NLog;
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using ConsoleAdministratorService.Configuration;
using Cyvavex.CAS.Common.Utilities;

namespace ConsoleAdministratorService.Network.TSM
{
	internal class TSMDetectionSocket
	{
		private readonly TsmConnectionSettings _config;
		private readonly NetworkSettings _networkConfig;
		private UdpClient _socket;
		public delegate Cyvavex.CAS.Common.Utilities.Definitions.DeviceType GetDeviceTypeDelegate();
		public GetDeviceTypeDelegate GetDeviceLicense = null;
		internal delegate string GetPositionNameDelegate();
		internal GetPositionNameDelegate GetPositionName { get; set; }
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		public TSMDetectionSocket(TsmConnectionSettings config, NetworkSettings networkSettings)
		{
			_config = config;
			_networkConfig = networkSettings;
		}

		public void ConfigureListenSocket()
		{
			IPAddress bindInterfaceIP = NetworkInterfaceUtility.GetBindInterfaceIP(_networkConfig.PrimaryAdapterName);
			Logger.Info(
				"TSM Detection socket starting. LocalIP=" + bindInterfaceIP +
				", MulticastEP=" + _config.PingMcastIP + ":" + _config.PingPort);

			try
			{
				_socket = new UdpClient(AddressFamily.InterNetwork)
				{
					MulticastLoopback = true,
					Ttl = Convert.ToInt16(_config.PingResponseTTL)
				};
				// Address reuse counts only when set before the bind
				_socket.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);
				// Binding to IPAddress.Any lets multicast datagrams for the port arrive; the join
				// below chooses the adapter through bindInterfaceIP.
				_socket.Client.Bind(new IPEndPoint(IPAddress.Any, _config.PingPort));
				_socket.JoinMulticastGroup(IPAddress.Parse(_config.PingMcastIP), bindInterfaceIP);

				// The socket is passed as state so each callback works on the socket that started
				// its receive, even after Restart has replaced _socket.
				_socket.BeginReceive(OnDataReceived, _socket);
			}
			catch (SocketException socketException)
			{
				Logger.Error(socketException);
			}
		}

		private void OnDataReceived(IAsyncResult result)
		{
			UdpClient socket = result.AsyncState as UdpClient;

			IPEndPoint receiveEndPoint = new IPEndPoint(IPAddress.Any, 0);

			try
			{
				var receivedBuffer = socket.EndReceive(result, ref receiveEndPoint);
				// Only the ASCII prefix is checked; the rest of the datagram is ignored.
				bool isPing = Encoding.ASCII.GetString(receivedBuffer).StartsWith("qSystemManager", StringComparison.Ordinal);

				if (isPing)
				{
					Logger.Info("Received Ping from TSM");
					// The reply goes unicast to the sender's endpoint, not to the multicast group.
					socket.Client.SendTo(GetAutoDetectMessage(), receiveEndPoint);
				}

				// Start listening again
				socket.BeginReceive(OnDataReceived, socket);
			}
			// Closing the socket ends the pending receive: ObjectDisposedException on Windows, an aborted operation elsewhere
			catch (Exception e) when (e is ObjectDisposedException || e is SocketException { SocketErrorCode: SocketError.OperationAborted })
			{
				Logger.Info("UDP Detection Socket Closed");
			}
			catch (SocketException e)
			{
				// Another socket error, such as an unreachable peer: keep listening
				Logger.Error(e);
				socket.BeginReceive(OnDataReceived, socket);
			}
		}

		public byte[] GetAutoDetectMessage()
		{
			// Layout: byte 0 holds the device type, a position name at offset 1 (length 39), the
			// assembly version at offset 40 (length 5) and the TCP port at offset 45; bytes not
			// written stay zero.
			byte[] autoDetectMessage = new byte[64];

			if (GetDeviceLicense != null)
			{
				// With no delegate, byte 0 stays 0.
				autoDetectMessage[0] = (byte)GetDeviceLicense();
			}
			string positionName = GetPositionName() ?? "";
			Converter.SetString(autoDetectMessage, 1, positionName, 39);

			string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
			Converter.SetString(autoDetectMessage, 40, version, 5);

			Converter.SetUShort(autoDetectMessage, 45, (ushort)_config.TcpPort);

			return autoDetectMessage;
		}

		internal void Start() => ConfigureListenSocket();

		/// <summary>
		/// Start must have run first, since _socket is null until then.
		/// </summary>
		internal void Stop() => _socket.Close();

		internal void Restart()
		{
			Stop();
			// Blocks the calling thread for four seconds between closing and rebinding.
			System.Threading.Thread.Sleep(4000);
			Start();
		}
	}
}
