/*
 * Keeps one TLS connection to the server at the configured address and Atlas port, and reconnects
 * in a loop until Close cancels the shared token. Start connects, checks the server certificate
 * and raises ConnectionStateChanged. It then sends a PositionDataRequest and awaits Receive, which
 * feeds each chunk it reads to ProcessDataReceived. ProcessDataReceived appends the bytes to
 * _received and either cuts messages out of it or, while _expectData is set, passes raw file data
 * through until the announced size is reached. Send serializes a message and writes it under
 * _streamLock, and it calls Close if the write fails.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using ConsoleAdministratorService.Configuration;
using static ConsoleAdministratorService.Microservices.AtlasService;
using NLog;
using Cyvavex.CAS.Common.ExtensionMethods;
using Cyvavex.CAS.Common.Messages.Atlas;
using Cyvavex.CAS.Common.Messages.Common;
using Cyvavex.CAS.Common.Utilities.Definitions;
using LogManager = NLog.LogManager;
using TcpClient = System.Net.Sockets.TcpClient;

namespace ConsoleAdministratorService.Network.Atlas
{
    public class AtlasClient
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public event EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChanged;
        public event EventHandler<MessageEventArgs> AtlasMessageReceived;
        public event EventHandler<DataReceivedEventArgs> AtlasDataReceived;
        public event EventHandler AtlasDataReceiveFinished;

        private readonly object _streamLock = new object();
        private readonly CmsConnectionSettings _settings;
        private readonly NetworkSettings _networkSettings;

        private TcpClient _client;
        private CancellationTokenSource _cancellation;
        private SslStream _sslStream;

        /// <summary>
        /// When true, incoming bytes are handed out as file data instead of being parsed as
        /// messages. This class only ever clears it, once _expectedDataRead reaches
        /// _expectedDataSize.
        /// </summary>
        internal bool _expectData;
        /// <summary>
        /// Total size of the announced file data. _expectedDataRead counts the bytes already
        /// delivered, and parsing returns to messages once read &gt;= size.
        /// </summary>
        internal long _expectedDataSize;
        private long _expectedDataRead;
        // Bytes of a message whose end has not arrived yet
        private readonly List<byte> _received = new List<byte>();

        public AtlasClient(CmsConnectionSettings settings, NetworkSettings networkSettings)
        {
            _settings = settings;
            _networkSettings = networkSettings;
            _expectData = false;
            _expectedDataSize = 0;
            _expectedDataRead = 0;
        }

        /// <summary>
        /// Each pass of the loop creates a TcpClient if there is none and races ConnectAsync
        /// against cancellation. On success it runs one whole session, then loops back to
        /// reconnect. The loop ends only when the token is cancelled.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> Start()
        {
            var connectSuccess = false;

            // A new token source is made for each call. Close, WaitBeforeRetry and the read in
            // Receive all observe this token.
            _cancellation = new CancellationTokenSource();
            Logger.Info("Connecting to server. Address={" + _settings.ConnectionIP + ":" + _settings.AtlasPort.ToString() + "}");

            while (!_cancellation.IsCancellationRequested)
            {
                if(_client == null)
                    _client = new TcpClient();

                try
                {
                    var connectTask = _client.ConnectAsync(_settings.ConnectionIP, _settings.AtlasPort);
                    // Cancellation will be triggered if the associated service gets shut down.
                    // When the service gets shut down, we do not need to wait while connecting.
                    var cancelTask = _cancellation.Token.WhenCanceled();
                    // WhenAny does not rethrow a faulted connect, so a failed attempt shows up
                    // below as an unconnected client. If cancellation wins, the while condition
                    // ends the loop on its next check.
                    var completedTask = await System.Threading.Tasks.Task.WhenAny(connectTask, cancelTask);

                    // Connection attempt completed
                    if (completedTask == connectTask)
                    {
                        // A connect that completed but failed leaves Connected false, so the
                        // attempt waits before retrying instead of spinning.
                        if (_client.Client != null && _client.Connected)
                        {
                            SocketUtility.SetSocketKeepAlive(_client.Client);

                            _sslStream = new SslStream(_client.GetStream(), false,
                                new RemoteCertificateValidationCallback(OnRemoteCertificateValidation));

                            // The name checked during the handshake is the remote IP as text, so
                            // the server certificate must match that address for
                            // OnRemoteCertificateValidation to see no policy errors. The handshake
                            // is synchronous and blocks this thread.
                            _sslStream.AuthenticateAsClient(((IPEndPoint)_client.Client.RemoteEndPoint).Address.ToString());
                            Logger.Info("Connected to server with SSL.");

                            // Inform other code that you are connected -----
                            ConnectionStateChanged?.Invoke(this, new ConnectionStateChangedEventArgs(ConnectionState.Connected));
                            // The first message identifies this position and the client type. It
                            // is written before Receive starts, so any reply is read by the
                            // receive loop.
                            Send(new PositionDataRequest
                                {
                                    PositionName = _networkSettings.PositionName,
                                    Client = PositionDataRequest.AtlasClientType.BI
                                }
                            );
                            // service Client messages
                            await Receive(_sslStream);

                            // Receive has returned because the server closed the connection, a
                            // read failed or the token was cancelled. Nulling the client makes the
                            // next pass build a fresh one.
                            _client.Close();
                            _client = null;

                            ConnectionStateChanged?.Invoke(this, new ConnectionStateChangedEventArgs(ConnectionState.Disconnected));
                        }
                        else
                        {
                            // Unsuccessful connection attempt, retry after timeout
                            await WaitBeforeRetry();
                        }
                    }
                }
                catch (SocketException se)
                {
                    // HostUnreachable is not logged. Socket errors loop straight to the next
                    // attempt without WaitBeforeRetry.
                    if (se.SocketErrorCode != SocketError.HostUnreachable)
                        Logger.Error(se, ToString());
                }
                catch (Exception ex) when (ex is AuthenticationException || ex is System.IO.IOException)
                {
                    // Refused certificate or failed handshake: drop this connection and wait before the next try
                    Logger.Error(ex, ToString());
                    // Nulling the client means the next attempt starts with a new socket rather
                    // than reusing the failed one.
                    _client.Close();
                    _client = null;
                    await WaitBeforeRetry();
                }
                catch (InvalidOperationException ex)
                {
                    Logger.Error(ex, ToString());
                }
                catch (NullReferenceException ex)
                {
                    Logger.Error(ex, ToString());
                }
                catch (OperationCanceledException ex)
                {
                    Logger.Error(ex, ToString());
                }
            }

            // Reached only after cancellation. A final Disconnected is raised even if the session
            // already raised one.
            _cancellation?.Dispose();
            _cancellation = null;
            ConnectionStateChanged?.Invoke(this, new ConnectionStateChangedEventArgs(ConnectionState.Disconnected));

            _client?.Close();
            _client = null;
            return connectSuccess;
        }

        /// <summary>
        /// Waits 10 seconds before the next connection attempt, or less when Close cancels.
        /// </summary>
        private async System.Threading.Tasks.Task WaitBeforeRetry()
        {
            using (var timeoutTask = 
                new CancellationTokenSource(TimeSpan.FromSeconds(10)))
            {
                var timeoutCompletionSource = 
                    new System.Threading.Tasks.TaskCompletionSource<bool>(
                        System.Threading.Tasks.TaskCreationOptions.RunContinuationsAsynchronously);
                // The timer registration completes the source after 10 seconds. WhenAny finishes
                // at that or at cancellation, whichever comes first, and throws for neither.
                // RunContinuationsAsynchronously keeps the rest of Start off the timer callback.
                using (timeoutTask.Token.Register(() => timeoutCompletionSource.TrySetResult(true)))
                    await System.Threading.Tasks.Task.WhenAny(timeoutCompletionSource.Task, _cancellation.Token.WhenCanceled());
            }
        }

        internal void Close()
        {
            Logger.Info($"{this}: Closing");
            // Cancelling ends the loop in Start, interrupts a pending read in Receive and cuts
            // WaitBeforeRetry short. It ends the whole client, not just the current connection.
            _cancellation.CancelAndWait();
            Logger.Info($"{this}: Close() complete");
        }


        /// <summary>
        /// GetBuffer returns the stream's internal array, which can be longer than the serialized
        /// data, so ms.Length bounds the write.
        /// </summary>
        public void Send(MessageBase message)
        {
            var m = new Message(message);
            Logger.Trace("Sending message to CMS-Atlas: " + m);
            using (var ms = new System.IO.MemoryStream())
            {
                m.Serialize(ms);
                Send(ms.GetBuffer(), (int)ms.Length);
            }
        }
        private void Send(byte[] data, int dataLength)
        {
            try
            {
                // The lock keeps writes from different threads from interleaving on the stream.
                // While no stream exists the write is simply skipped.
                lock (_streamLock)
                    _sslStream?.Write(data, 0, dataLength);
            }
            catch (ObjectDisposedException ex)
            {
                Logger.Error(ex, ToString());
                // Closing on a write failure cancels the token, so Start stops reconnecting as
                // well.
                Close();
            }
            catch (NotSupportedException ex)
            {
                Logger.Error(ex, ToString());
                Close();
            }
            catch (System.IO.IOException ex)
            {
                Logger.Error(ex, ToString());
                Close();
            }
        }


        /// <summary>
        /// Each pass allocates a fresh buffer of TcpReceiveData.BufferSize bytes, reads once and
        /// processes what arrived. It stops on a zero-byte read, a socket or IO error, or
        /// cancellation.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> Receive(System.IO.Stream client)
        {
            try
            {
                // Clearing drops any partial message left over from a previous connection, so it
                // cannot merge with new bytes.
                _received.Clear();
                var clientState = ClientConnectionState.IsConnected;
                while (clientState == ClientConnectionState.IsConnected)
                {
                    try
                    {
                        var data = new TcpReceiveData
                        {
                            _workStream = client
                        };

                        var readTask = client.ReadAsync(data._buffer, 0, TcpReceiveData.BufferSize);
                        // Cancellation surfaces here as OperationCanceledException and is handled
                        // below as CancelledByUser.
                        await readTask.WithCancellation(_cancellation.Token);

                        // Result is safe to read because the task has already completed.
                        if (readTask.Result > 0)
                        {
                            ProcessDataReceived(data._buffer, readTask.Result);
                        }
                        else
                        {
                            // Zero bytes read: the server closed the connection.
                            clientState = ClientConnectionState.Disconnected;
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        clientState = ClientConnectionState.CancelledByUser;
                        break;
                    }
                    catch (SocketException se)
                    {
                        Logger.Error(se, ToString());
                        clientState = ClientConnectionState.Disconnected;
                    }
                    catch (System.IO.IOException ioe)
                    {
                        Logger.Error(ioe, ToString());
                        clientState = ClientConnectionState.Disconnected;
                    }
                }
                Logger.Debug(ToString() + ": Receive() loop ending. ClientState=" + clientState.ToString());
            }
            catch (Exception ex)
            {
                Logger.Error(ex, ToString());
            }
            return true;
        }

        /// <summary>
        /// Array.Resize makes a new array of exactly bytesRead bytes, so only the bytes actually
        /// read are appended. For example, 1500 bytes read into a 100000-byte buffer become a
        /// 1500-element array. The caller's buffer is left unchanged.
        /// </summary>
        private void ProcessDataReceived(byte[] data, int bytesRead)
        {
            Array.Resize(ref data, bytesRead);
            _received.AddRange(data);
            // One message at a time: a message may announce file data that follows it in the same read
            while (_received.Count > 0)
            {
                if (!_expectData)
                {
                    // When TryTake fails the loop stops and the bytes stay in _received, so the
                    // next read can complete the message.
                    if (!Message.TryTake(_received, out var clientMessage))
                        break;

                    // The logged length is this read's byte count, not the length of the failed
                    // message.
                    if (clientMessage != null)
                    {
                        // Handlers run synchronously here, so a handler that sets _expectData
                        // makes the next pass of the loop treat the following bytes as file data.
                        OnAtlasMessageReceived(clientMessage);
                    }
                    else
                    {
                        Logger.Error("Error: Unable to deserialize messages. Length=" + bytesRead);
                    }
                }
                else
                {
                    // Received file data, up to its announced size; what follows is the next message
                    var count = (int)Math.Min(_received.Count, _expectedDataSize - _expectedDataRead);
                    // Only up to the remaining announced size is taken. For example, with size
                    // 5000, 3000 already read and 4000 bytes buffered, count is min(4000, 2000) =
                    // 2000. The read total becomes 5000, the transfer finishes, and the other 2000
                    // bytes are parsed as messages.
                    List<byte> dataBuffer = _received.GetRange(0, count);
                    _received.RemoveRange(0, count);
                    _expectedDataRead += count;

                    OnAtlasDataReceived(dataBuffer);

                    if (_expectedDataRead >= _expectedDataSize)
                    {
                        _expectData = false;
                        _expectedDataRead = 0;
                        _expectedDataSize = 0;
                        OnAtlasDataReceivedFinished();
                    }
                }
            }
        }

        /// <summary>
        /// Every part must hold. CanWrite is false once the stream is disposed.
        /// </summary>
        internal bool Connected()
        {
            return _client != null && _client.Client != null && _client.Connected && _sslStream != null && _sslStream.CanWrite ;
        }

        private void OnAtlasDataReceived(List<byte> dataBuffer)
        {
            DataReceivedEventArgs eventArgs = new DataReceivedEventArgs();
            eventArgs.Data = dataBuffer;

            AtlasDataReceived?.Invoke(this, eventArgs);
        }

        private void OnAtlasMessageReceived(MessageBase clientMessage)
        {
            var eventArgs = new MessageEventArgs
            {
                Message = clientMessage
            };

            AtlasMessageReceived?.Invoke(this, eventArgs);
        }

        private void OnAtlasDataReceivedFinished()
        {
            Logger.Info("Finished receiving file data.");
            // Handlers receive null instead of an EventArgs instance.
            AtlasDataReceiveFinished?.Invoke(this, null);
        }

        /// <summary>
        /// Only certificates with no policy errors are accepted. A refusal makes
        /// AuthenticateAsClient throw AuthenticationException, which Start handles by closing and
        /// waiting before the next attempt.
        /// </summary>
        private static bool OnRemoteCertificateValidation(object something, X509Certificate cert, X509Chain chain, SslPolicyErrors err)
        {
            if (err == SslPolicyErrors.None)
                return true;

            Logger.Error("Server certificate validation failed: " + err);
            return false;
        }
    }

    public class DataReceivedEventArgs : EventArgs
    {
        public List<byte> Data { get; set; }
        public DataReceivedEventArgs()
        {

        }
    }

    internal class TcpReceiveData
    {
        /// <summary>
        /// Size of each single read. Receive allocates a new buffer of this size for every read.
        /// </summary>
        public static readonly int BufferSize = 100000;

        public System.IO.Stream _workStream;

        public byte[] _buffer;                    // Receive buffer

        public List<byte> _finalBuffer;
        public TcpReceiveData()
        {
            _workStream = null;
            _buffer = new byte[BufferSize];
            _finalBuffer = new List<byte>();
        }

        internal void ResetByteList()
        {
            _finalBuffer = new List<byte>();
        }

        internal void ResetBuffer()
        {
            _buffer = new byte[BufferSize];
        }
    }
}
