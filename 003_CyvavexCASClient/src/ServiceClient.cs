/*
 * Keeps a TCP connection from a loopback-bound socket to port 8872 on localhost, and raises an
 * event for each message it decodes from incoming bytes. ConnectAsync loops while AutoReconnect is
 * set. Each connect attempt uses a new socket and is raced against a task from the cancellation
 * token, and on success Listen runs on a worker task that the loop awaits before it loops again.
 * Listen reads until the peer closes, an IO error occurs or the token is cancelled, keeping the
 * bytes of a message split across reads until the rest arrives. It then closes
 * the socket, disposes the token source and reports the final state, and the loop connects again
 * with a new socket and token. Close clears AutoReconnect, cancels the token and waits for the
 * worker.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Cyvavex.CAS.Common.Messages.Common;
using Cyvavex.CAS.Common.Utilities.Definitions;
using NLog;
using System.Net;
using Cyvavex.CAS.Common.ExtensionMethods;

namespace Cyvavex.CAS.Client
{
    public class ServiceClient
    {
        private ILogger Logger;
        public event EventHandler<MessageEventArgs> MessageReceived;
        public event EventHandler<ClientConnectionState> SocketStateChanged;
        public event EventHandler<EventArgs> ConnectionCompleted;

        /// <summary>
        /// Defaults to false, so ConnectAsync returns without trying to connect unless a caller
        /// sets this first; only internal code can read it.
        /// </summary>
        public bool AutoReconnect { internal get; set; } = false;

        public ServiceClient(ILogger logger)
        {
            Logger = logger;
        }

        public bool Connected { get { return _client != null && _client.Connected; } }

        private TcpClient _client;
        private Task _workerTask;

        private System.Threading.CancellationTokenSource _cancelTokenSource;

        public async Task ConnectAsync()
        {
            // A new source is made on each call; Listen reads this field for its reads and Close
            // cancels through it.
            _cancelTokenSource = new System.Threading.CancellationTokenSource();

            while (AutoReconnect)
            {
                // Listen disposes the source when a connection ends, so the next one takes a new one.
                if (_cancelTokenSource == null)
                    _cancelTokenSource = new System.Threading.CancellationTokenSource();
                // Each attempt takes a new client: one that was closed or failed to connect
                // cannot connect again.
                _client?.Dispose();
                _client = new TcpClient(new IPEndPoint(IPAddress.Loopback, 0));
                try
                {
                    var connectTask = _client.ConnectAsync("localhost", 8872);

                    Task cancelTask = _cancelTokenSource.Token.WhenCanceled();

                    // If the token task finishes first, the break below leaves the loop without
                    // waiting for the connect.
                    if (await Task.WhenAny(new[] { connectTask, cancelTask }) == connectTask)
                    {
                        // A connect that finishes without a connected socket is retried at once,
                        // with no delay.
                        if (_client.Client == null || !_client.Connected)
                            continue;

                        // Run on the thread pool and not awaited, so handlers may still be running
                        // while Listen starts reading.
                        Task.Run(() =>
                        {
                            ConnectionCompleted?.Invoke(this, new EventArgs());
                        });

                        _workerTask = Task.Run(() =>
                        {
                            return Listen();
                        });

                        // Holds this loop until Listen ends; the continue then reconnects only if
                        // AutoReconnect is still true, which Close clears.
                        await _workerTask;
                        continue;
                    }
                    
                    // Close cancelled a pending connect: this attempt's socket and token go with it.
                    _client.Dispose();
                    _cancelTokenSource.Dispose();
                    _cancelTokenSource = null;
                    break;
                }
                catch (SocketException ex)
                {
                    // Connect failures are logged and the loop retries with no delay.
                    Logger.Error(ex.Message);
                }
            }
        }

        public async Task<bool> Listen()
        {
            var clientStream = _client.GetStream();
            ClientConnectionState socketState = ClientConnectionState.CONNECTED;
            var received = new System.Collections.Generic.List<byte>();

            SocketStateChanged?.Invoke(this, socketState);

            while (true)
            {
                try
                {
                    // Each read takes at most 16384 bytes; they join the bytes still waiting for
                    // the end of their message.
                    byte[] receiveBuffer = new byte[16384];
                    int bytesReceived = await clientStream.ReadAsync(receiveBuffer, 0, receiveBuffer.Length).WithCancellation(_cancelTokenSource.Token);
                    // A zero-byte read means the peer closed its side; the break below ends the
                    // loop with that state.
                    if (bytesReceived == 0)
                    {
                        socketState = ClientConnectionState.REMOTE_CLOSED;
                    }
                    else
                    {
                        // Trims the array to the bytes read, e.g. 300 bytes read leaves a
                        // 300-element array, so no trailing zeros reach Deserialize.
                        Array.Resize(ref receiveBuffer, bytesReceived);
                        received.AddRange(receiveBuffer);

                        Console.WriteLine(Encoding.Default.GetString(receiveBuffer));
                        while (Message.TryTake(received, out MessageBase receivedMessage))
                        {
                            if (receivedMessage != null)
                                MessageReceived?.Invoke(this, new MessageEventArgs() { Message = receivedMessage });
                            else
                                Logger.Error("Error: Unable to deserialize messages. Length=" + bytesReceived);
                        }
                        continue;
                    }
                    break;
                }
                catch (System.OperationCanceledException)
                {
                    // Reached when Close cancels the token while a read is pending.
                    socketState = ClientConnectionState.LOCAL_CLOSED;
                    break;
                }
                catch (System.IO.IOException ex)
                {
                    socketState = ClientConnectionState.REMOTE_CLOSED;
                    Logger.Error(ex.Message);
                    break;
                }
            }

            Logger.Info("Closing socket");
            // Closing before the state event means handlers see Connected as false.
            _client.Close();
            _cancelTokenSource.Dispose();
            _cancelTokenSource = null;

            SocketStateChanged?.Invoke(this, socketState);
            return true;
        }

        public void Send(MessageBase message)
        {
            Message msg = new Message(message);

            // Needs _client to exist already, which only ConnectAsync creates.
            if (this._client.Connected)
            {
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    msg.Serialize(memoryStream);

                    // GetBuffer returns the whole backing array, so only Length bytes are written,
                    // not its spare capacity.
                    this._client.GetStream().Write(memoryStream.GetBuffer(), 0, (int)memoryStream.Length);
                }
            }
            else
            {
                Logger.Info($"{this}: Send() ignored - Client not connected");
            }
        }

        public void Close()
        {
            Logger.Info($"{this}: Closing");
            // Cleared first so the ConnectAsync loop exits after Listen returns instead of
            // reconnecting.
            AutoReconnect = false;

            _cancelTokenSource.CancelAndWait();
            // Blocks the caller until Listen has finished its cleanup and state event.
            _workerTask?.Wait();
            Logger.Info($"{this}: Close complete");
        }
    }
}
