/*
 * Accepts TCP connections on a local endpoint and hands each one to a caller-supplied handler on
 * the thread pool. Accepted clients are kept in Clients so data can be written to all of them or
 * to one. RunServerAsync accepts until StopServerAsync clears IsRunning and cancels the token.
 * Each accepted client is added to Clients and passed to RunClientRequestAsync, which removes it
 * again when the handler returns true. Adding and removing in those two methods lock Clients, and
 * the per-client send serializes its writes with sendLock.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using NLog;
using System.Threading.Tasks;
using Cyvavex.CAS.Common.ExtensionMethods;

namespace ConsoleAdministratorService.Network
{
    public class TcpSocketManager
    {
        private readonly ILogger Logger;
        /// <summary>
        /// A handler result of true removes the client from Clients. With false the client stays
        /// listed until SendDataToClients finds it disconnected.
        /// </summary>
        private readonly Func<TcpClient, Task<bool>> _funcPtr;
        private readonly IPEndPoint _localEP;
        private CancellationTokenSource _cancellation;

        private readonly object sendLock = new object();

        public bool IsRunning { get; set; }

        public ObservableCollection<TcpClient> Clients { get; set; }

        public TcpSocketManager(ILogger logger, Func<TcpClient, Task<bool>> funcPtr, IPEndPoint localEP)
        {
            Logger = logger;
            _funcPtr = funcPtr;                                             // Function to call when we get a new connection
            _localEP = localEP;                                             // Local listener info
            Clients = new ObservableCollection<TcpClient>();                // Clients currently connected
        }

        /// <summary>
        /// Being async void, the caller cannot await this method or observe its exceptions, so
        /// every failure is caught and logged inside. The rethrow below lands in the outer catch
        /// and ends the listener.
        /// </summary>
        public async void RunServerAsync()
        {
            Logger.Info("Starting TCP listener");

            IsRunning = true;

            try
            {
                var listener = new TcpListener(_localEP);

                listener.ExclusiveAddressUse = false;
                // ReuseAddress lets the listener bind its port even while earlier sockets on that
                // address still linger.
                listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);
                listener.Start();

                // The token exists only from here on. A stop requested earlier just clears
                // IsRunning, which the loop condition checks.
                _cancellation = new CancellationTokenSource();

                while (IsRunning)
                {
                    TcpClient hSocket;
                    try
                    {
                        hSocket = await listener.AcceptTcpClientAsync().WithCancellation(_cancellation.Token);
                        // A client that arrives just as stop is requested is not added, and the
                        // loop ends.
                        _cancellation.Token.ThrowIfCancellationRequested();
                        lock (Clients)
                            Clients.Add(hSocket);
                    }
                    catch (System.OperationCanceledException)
                    {
                        break;
                    }
                    catch (System.InvalidOperationException e)
                    {
                        Logger.Info("Stopping TCP listener");
                        Logger.Error(e.Message);
                        throw;
                    }

                    // Not awaited, so accepting continues while each handler runs.
                    RunClientRequestAsync(hSocket);
                }

                listener.Stop();

                Logger.Info("Stopping TCP listener");
            }
            catch (System.OperationCanceledException)
            {
            }
            catch (SocketException e)
            {
                Logger.Error(e.Message);
            }
            catch (Exception e)
            {
                Logger.Error(e.Message);
            }
            // Not accepting any more, whether stopped or failed
            IsRunning = false;
            _cancellation?.Dispose();

        }

        //Process Client Requests
        public Task RunClientRequestAsync(TcpClient client)
        {
            // The client stays in Clients when the handler throws, because the removal below is
            // skipped.
            return Task.Run(async () =>
            {
                try
                {
                    if (client.Connected)
                    {
                        Logger.Info("Processing TCP client request from: " + ((IPEndPoint)client.Client.RemoteEndPoint).ToString() +
                                    " using local port: " + ((IPEndPoint)client.Client.LocalEndPoint).Port.ToString());

                        if (await _funcPtr(client))
                        {
                            // Removal is skipped when the client's socket is gone.
                            if (client.Client != null)
                            {
                                if (client.Connected)
                                {
                                    Logger.Debug("Removing and disconnecting Client{" + ((IPEndPoint)client.Client.RemoteEndPoint).ToString() +
                                             "}, using local port: " + ((IPEndPoint)client.Client.LocalEndPoint).Port.ToString());
                                }

                                lock (Clients)
                                    Clients.Remove(client);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(e.Message);
                    if (e.InnerException != null)
                    {
                        Logger.Error("Inner Exception: " + e.InnerException.ToString());
                    }
                }
            });
        }

        /// <summary>
        /// Returns at once. The listener stops when the pending accept observes the cancellation.
        /// </summary>
        public void StopServerAsync()
        {
            IsRunning = false;
            _cancellation?.Cancel();
        }

        //Send data to all connected clients, drop the disconnected ones
        public void SendDataToClients(byte[] data)
        {
            Logger.Info("Sending Data to all clients");
            var indexesToRemove = new List<int>();
            // Disconnected clients cannot be removed while enumerating, so their indexes are
            // collected first. Removing from the highest index down keeps the lower indexes valid.
            // For example, indexes [1, 3] remove 3, then 1.
            foreach (var client in Clients)
            {
                if (client.Connected)
                {
                    try
                    {
                        var stream = client.GetStream();
                        stream.Write(data, 0, data.Length);
                        stream.Flush();
                    }
                    catch (Exception e)
                    {
                        Logger.Error(e.ToString());
                    }
                    
                }
                else
                {
                    indexesToRemove.Add(Clients.IndexOf(client));
                }
            }

            for (var i = indexesToRemove.Count - 1; i >= 0; i--)
            {
                Clients.RemoveAt(indexesToRemove[i]);
            }
        }

        public void SendDataToClient(byte[] data, int index)
        {
            Logger.Info("Sending Data to a client");
            try
            {
                // An index out of range is caught and logged in the same way as a write error.
                var stream = Clients[index].GetStream();
                stream.Write(data, 0, data.Length);
                stream.Flush();
            }
            catch (Exception e)
            {
                Logger.Error(e.ToString());
            }
        }
        public void SendDataToClient(byte[] data, TcpClient client)
        {
            // This lock serializes only calls to this overload; the other send methods do not take
            // it.
            lock(sendLock)
            {
                Logger.Info("Sending Data to a client");
                try
                {
                    var stream = client.GetStream();
                    stream.Write(data, 0, data.Length);
                    stream.Flush();
                }
                catch (Exception e)
                {
                    Logger.Error(e.ToString());
                }
            }
        }
    }
}
