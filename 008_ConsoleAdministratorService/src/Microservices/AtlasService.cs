/*
 * Wraps an AtlasClient: it forwards connection states, tracks login, routes incoming messages by
 * type and relays outgoing ones. A design file is served from the local copy when its checksum
 * matches; otherwise it is requested. A successful response with a length makes the client expect
 * raw data. That data is streamed into a DesignFileManager and extracted when the stream ends,
 * after which the launcher is told and a restart is requested. SendAndGetResponse lets one request
 * at a time await a string list reply keyed by request type, with a timeout. Role and user list
 * replies complete that wait if one exists, or else go to the launcher.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyvavex.CAS.Common.Messages.Atlas;
using Cyvavex.CAS.Common.Messages.Common;
using Cyvavex.CAS.Common.Messages.Client;
using Cyvavex.CAS.Common.Utilities.Definitions;
using ConsoleAdministratorService.Utilities;
using ConsoleAdministratorService.Configuration;
using System.IO;
using NLog;
using ConsoleAdministratorService.Network.Atlas;

using Message = Cyvavex.CAS.Common.Messages.Common.MessageBase;
using DesignResponse = Cyvavex.CAS.Common.Messages.Atlas.DesignResponse;
using LoginMessage = Cyvavex.CAS.Common.Messages.Atlas.LoginMessage;
using LogoutMessage = Cyvavex.CAS.Common.Messages.Atlas.LogoutMessage;

namespace ConsoleAdministratorService.Microservices
{
    public class AtlasService
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Carries the state a connection change moved to. The constructor is internal, so only
        /// this assembly creates instances.
        /// </summary>
        public class ConnectionStateChangedEventArgs : EventArgs
        {
            internal ConnectionStateChangedEventArgs(ConnectionState newState)
            {
                ConnectionState = newState;
            }

            internal
            ConnectionState ConnectionState { get; private set; }
        }

        public event EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChanged;
        public event EventHandler<MessageEventArgs> SendMessageToConsoleLauncher;
        public event EventHandler<RestartMessageEventArgs> StartOrRestartConsoleApplication;

        private readonly CSoftClientSettings _clientSettings;
        /// <summary>
        /// Set only from a successful DesignResponse with a positive length until the data stream
        /// finishes. The data handlers use it without a null check.
        /// </summary>
        private DesignFileManager _fileManager;

        private readonly AtlasClient _atlasClient;

        private bool _isLoggedIn;
        /// <summary>
        /// Recorded when a login is sent and kept only if the login succeeds. It is cleared on any
        /// state other than LoggedIn and is used to filter design list notifications.
        /// </summary>
        private string _lastLoggedInUsername;

        public AtlasService(CSoftClientSettings config)
        {
            _clientSettings = config;
            _atlasClient = new AtlasClient(config.CmsConnectionSettings, config.HardwareSettings.NetworkSettings);

            _atlasClient.ConnectionStateChanged += AtlasClientConnectionStateChanged;
            _atlasClient.AtlasMessageReceived += AtlasMessageReceivedEventHandler;
            _atlasClient.AtlasDataReceived += AtlasDataReceivedEventHandler;
            _atlasClient.AtlasDataReceiveFinished += AtlasDataReceiveFinishedEventHandler;
        }

        /// <summary>
        /// Connects only when the flag is set, the address is non-empty and the Atlas port is
        /// non-zero. Otherwise it reports LoggedOut straight away. That event is raised without a
        /// null check, so a subscriber must be attached before Start.
        /// </summary>
        public async Task Start()
        {
            if (_clientSettings.CmsConnectionSettings.ConnectToCMS 
                && !string.IsNullOrEmpty(_clientSettings.CmsConnectionSettings.ConnectionIP)
                && _clientSettings.CmsConnectionSettings.AtlasPort != 0)
            {
                await _atlasClient.Start();
            }
            else
            {
                ConnectionStateChanged(this, new ConnectionStateChangedEventArgs(ConnectionState.LoggedOut));
            }
        }

        public void Stop()
        {
            _atlasClient.Close();
        }

        /// <summary>
        /// Start's task is not awaited, so Restart returns before the new connection attempt
        /// finishes.
        /// </summary>
        internal void Restart()
        {
            Stop();
            Start();
        }
        
        /// <summary>
        /// Any state other than LoggedIn drops the login flag and username before the event is
        /// passed on with the client as sender.
        /// </summary>
        private void AtlasClientConnectionStateChanged(object sender, ConnectionStateChangedEventArgs e)
        {
            if (e.ConnectionState != ConnectionState.LoggedIn)
            {
                _isLoggedIn = false;
                _lastLoggedInUsername = "";
            }
            ConnectionStateChanged?.Invoke(sender, e);
        }

        /// <summary>
        /// Dispatch is on the runtime type of the message. Types not listed here are dropped
        /// without logging.
        /// </summary>
        private void AtlasMessageReceivedEventHandler(object sender, MessageEventArgs e)
        {
            switch (e.Message)
            {
                case PositionDataResponse pdr:
                    ProcessPositionDataResponseMessage(pdr);
                    break;

                case LoginResponse lmp:
                    ProcessLoginResponseMessage(lmp);
                    break;

                case DesignListMessage dlm:
                    HandleDesignListMessage(dlm);
                    break;

                case DesignListChangedNotification dlcn:
                    HandleDesignListChangedNotification(dlcn);
                    break;

                case DesignResponse dr:
                    ProcessDesignResponseMessage(dr);
                    break;
                case RoleListResponse rl:
                    ProcessRoleListMessage(rl);
                    break;
                case UsersByRoleResponse ubrl:
                    ProcessUsersByRoleResponseMessage(ubrl);
                    break;
            }
        }

        /// <summary>
        /// Each chunk is appended in arrival order to the file opened by
        /// ProcessDesignResponseMessage.
        /// </summary>
        private void AtlasDataReceivedEventHandler(object sender, DataReceivedEventArgs e)
        {
            _fileManager.WriteDataToStream(e.Data);
        }

        /// <summary>
        /// When the stream ends, the design is extracted and the file named after the extracted
        /// file's base name is deleted. The launcher then gets a success response with the path, a
        /// restart is requested, and the manager is dropped so it is not reused for the next
        /// download.
        /// </summary>
        private void AtlasDataReceiveFinishedEventHandler(object sender, object e)
        {
            string path = _fileManager.ExtractTdaFile();            
            DesignDataFileManager.DeleteCposiFile(Logger, Path.GetFileNameWithoutExtension(path));
            DesignFileManager.Cleanup();

            Logger.Info("Sending start runtime command.");
            SendMessageToConsoleLauncher?.Invoke(this, new MessageEventArgs(new Cyvavex.CAS.Common.Messages.Client.DesignResponse()
            {
                Result = Cyvavex.CAS.Common.Messages.Client.DesignResponse.DesignResult.Success,
                FileName = path,
            }));

            StartOrRestartConsoleApplication?.Invoke(this, new RestartMessageEventArgs(CsoftRestartBehavior.Restart, path));
            _fileManager = null;
        }

        /// <summary>
        /// A login goes through ProcessLoginRequestMessage so the username is remembered, and a
        /// design request may be served locally. Any other type is logged and not sent.
        /// </summary>
        public void Send(Message message)
        {
            switch (message)
            {
                case LoginMessage lm:
                    ProcessLoginRequestMessage(lm);
                    break;
                case LogoutMessage dlm:
                    _atlasClient.Send(dlm);
                    break;
                case DesignRequestMessage drm:
                    ProcessDesignRequestMessage(drm);
                    break;
                case UsersByRoleRequest ubr:
                    _atlasClient.Send(ubr);
                    break;
                default:
                    Logger.Info("Send(): Ignoring message {" + message + "}");
                    break;
            }
        }

        /// <summary>
        /// Returns null when not connected or when no reply comes within ResponseTimeout. The
        /// waiter is keyed by the request's runtime type, and the reply handlers look it up by the
        /// request type they answer. For example, a UsersByRoleRequest answered within ten seconds
        /// returns that reply's Users list.
        /// </summary>
        public async Task<object> SendAndGetResponse(object sender, Message message)
        {
            if (IsAtlasConnected())
            {
                Type messageType = message.GetType();
                var taskCompletionSource = new TaskCompletionSource<List<string>>();
                // One request waits at a time, so each response goes to the request it answers
                await _responseLock.WaitAsync();
                try
                {
                    // Registered before sending, so a reply that arrives at once still finds its
                    // waiter.
                    lock (responseTasks)
                        responseTasks.Add(messageType, taskCompletionSource);

                    _atlasClient.Send(message);
                    // A dropped connection or a server that never answers gives no result
                    var answered = await Task.WhenAny(taskCompletionSource.Task, Task.Delay(ResponseTimeout)) == taskCompletionSource.Task;
                    return answered ? taskCompletionSource.Task.Result : null;
                }
                finally
                {
                    // Removed in every case, so a reply that arrives after a timeout finds no
                    // waiter and is forwarded to the launcher instead.
                    lock (responseTasks)
                        responseTasks.Remove(messageType);
                    _responseLock.Release();
                }
            }
            return null;
        }

        private void ProcessLoginRequestMessage(LoginMessage loginMessage)
        {
            _lastLoggedInUsername = loginMessage.Username;
            _atlasClient.Send(loginMessage);
        }

        /// <summary>
        /// A local file that exists and matches the hash is extracted and reported without
        /// contacting the server. An IOException is answered with ErrorAccessFile. The launcher
        /// event is raised without a null check on both paths, so it needs a subscriber.
        /// </summary>
        private void ProcessDesignRequestMessage(DesignRequestMessage designRequest)
        {
            DesignFileManager designFileManager = new DesignFileManager(designRequest.FileName);
            try
            {

                if (designFileManager.FileExists() && designFileManager.ValidateChecksum(designRequest.FileHash))
                {
                    Logger.Info("ProcessDesignRequestMessage(): Extracting " + designRequest.FileName);
                    var tdaFilePath = designFileManager.ExtractTdaFile();

                    SendMessageToConsoleLauncher.Invoke(this, new MessageEventArgs(new Cyvavex.CAS.Common.Messages.Client.DesignResponse()
                    {
                        Result = Cyvavex.CAS.Common.Messages.Client.DesignResponse.DesignResult.Success,
                        FileName = tdaFilePath,
                    }));

                    StartOrRestartConsoleApplication?.Invoke(this, new RestartMessageEventArgs(CsoftRestartBehavior.Restart, tdaFilePath));
                }
                else
                {
                    _atlasClient.Send(designRequest);
                }
            }
            catch (IOException e)
            {
                Logger.Error(e, "ProcessDesignRequestMessage() failed");
                SendMessageToConsoleLauncher.Invoke(this, new MessageEventArgs(new Cyvavex.CAS.Common.Messages.Client.DesignResponse()
                {
                    Result = Cyvavex.CAS.Common.Messages.Client.DesignResponse.DesignResult.ErrorAccessFile,
                }));
            }
        }

        /// <summary>
        /// The configuration is written only when at least one port actually changed.
        /// </summary>
        private void ProcessPositionDataResponseMessage(PositionDataResponse pdr)
        {
            Logger.Debug("Received PositionDataResponse {AliasPort=" + pdr.AliasPort + ", CryptoSyncPort="
                + pdr.CryptoSyncPort + "}");

            if (_clientSettings.CmsConnectionSettings.CopyValidParameters(pdr))
            {
                ConfigWriter.WriteConfiguration(_clientSettings, false);
            }
        }

        /// <summary>
        /// If a SendAndGetResponse call is waiting, the user list completes it; otherwise the whole
        /// reply goes to the launcher. TrySetResult has no effect on a task that is already
        /// complete.
        /// </summary>
        private void ProcessUsersByRoleResponseMessage(UsersByRoleResponse ubrl)
        {
            Logger.Debug("Received UsersByRoleResponse {UserCount=" + ubrl.Users.Count + "}");

            // An instance is created only to get its type, which must match the key that
            // SendAndGetResponse registered.
            Type responseType = new UsersByRoleRequest().GetType();
            if (TryGetResponseTask(responseType, out var responseTask))
            {
                responseTask?.TrySetResult(ubrl.Users);
                return;
            }

            SendMessageToConsoleLauncher?.Invoke(this, new MessageEventArgs(ubrl));
        }

        private void ProcessRoleListMessage(RoleListResponse rl)
        {
            Logger.Debug("Received RoleListResponse {RoleCount=" + rl.Roles.Count + "}");

            Type responseType = new RoleListRequest().GetType();

            if (TryGetResponseTask(responseType, out var responseTask))
            {
                responseTask?.TrySetResult(rl.Roles);
                return;
            }

            SendMessageToConsoleLauncher?.Invoke(this, new MessageEventArgs(rl));
        }

        private void ProcessLoginResponseMessage(LoginResponse loginMessage)
        {
            Logger.Debug("Received LoginResponse {Result=" + loginMessage.Result + "}");
            _isLoggedIn = loginMessage.Result == LoginResponse.AtlasLoginStatus.Success;
            // The username remembered at send time survives only a successful login.
            _lastLoggedInUsername = loginMessage.Result == LoginResponse.AtlasLoginStatus.Success ? _lastLoggedInUsername : "";

            SendMessageToConsoleLauncher?.Invoke(this, new MessageEventArgs(loginMessage));
        }

        /// <summary>
        /// On success with a positive length, the client is told how many bytes to expect. Then any
        /// old local file is deleted and a new write stream is opened, which must be ready before
        /// the first data chunk arrives. Any other result is passed to the launcher with the file
        /// name.
        /// </summary>
        private void ProcessDesignResponseMessage(DesignResponse designResponse)
        {
            Logger.Debug($"Received {designResponse}");
            if (designResponse.Result == DesignResponse.DesignResult.Success && designResponse.Length > 0)
            {
                _atlasClient._expectData = true;
                _atlasClient._expectedDataSize = designResponse.Length;

                _fileManager = new DesignFileManager(designResponse.FileName);
                _fileManager.Delete();

                _fileManager.BeginStreamWrite();
            }
            else
            {
                SendMessageToConsoleLauncher?.Invoke(this, new MessageEventArgs(new Cyvavex.CAS.Common.Messages.Client.DesignResponse()
                {
                    FileName = designResponse.FileName,
                    Result = designResponse.Result
                }));
            }
        }

        /// <summary>
        /// Notifies the launcher only for the user logged in through this service. The empty check
        /// stops a match while no one is logged in, since the username is then "".
        /// </summary>
        private void HandleDesignListChangedNotification(DesignListChangedNotification dlcn)
        {
            Logger.Debug($"Received {dlcn}");
            if (dlcn.Username == _lastLoggedInUsername && dlcn.Username != "")
            {
                SendMessageToConsoleLauncher?.Invoke(this, new MessageEventArgs(new UpdatedConfigurationNotification()));
            }
        }

        private void HandleDesignListMessage(DesignListMessage designListMessage)
        {
            Logger.Debug("Received " + designListMessage);

            SendMessageToConsoleLauncher?.Invoke(this, new MessageEventArgs(designListMessage));
        }

        /// <summary>
        /// Maps a request type to the task awaiting its reply. Every access locks the dictionary.
        /// </summary>
        private Dictionary<Type, TaskCompletionSource<List<string>>> responseTasks = new Dictionary<Type, TaskCompletionSource<List<string>>>();
        /// <summary>
        /// A count of one lets only one SendAndGetResponse call wait at a time.
        /// </summary>
        private readonly System.Threading.SemaphoreSlim _responseLock = new System.Threading.SemaphoreSlim(1, 1);
        /// <summary>
        /// How long SendAndGetResponse waits for a reply before returning null.
        /// </summary>
        private static readonly TimeSpan ResponseTimeout = TimeSpan.FromSeconds(10);

        private bool TryGetResponseTask(Type requestType, out TaskCompletionSource<List<string>> responseTask)
        {
            lock (responseTasks)
                return responseTasks.TryGetValue(requestType, out responseTask);
        }

        public bool IsAtlasConnected()
        {
            return _atlasClient.Connected();
        }

        /// <summary>
        /// A successful login counts only while the connection is still up.
        /// </summary>
        public bool IsLoggedIn
        {
            get
            {
                return _atlasClient.Connected() && _isLoggedIn;
            }
        }
    }
}
