/*
 * Serves one TLS-wrapped TCP connection from a remote management peer: it authenticates as the
 * server with the given certificate, then reads in a loop and hands each read to
 * ProcessDataReceived. That method works as a state machine. Flags set by earlier requests route
 * raw bytes first, in this order: configuration header, configuration upload, design (TDA) data,
 * then firmware data. Only when no flag is set are the bytes parsed as a single TSM message and
 * dispatched. Most requests are checked against the configured username and password, and some
 * also need the license delegate to allow remote management. Work goes out through events and the
 * owner's delegates, and replies are written synchronously through Send, which needs the stream
 * that Process creates.
 */
using System;
using Math = System.Math;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Security.Policy;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using Cyvavex.CAS.Common;
using Cyvavex.CAS.Common.Utilities;
using ConsoleAdministratorService.Microservices;
using Cyvavex.CAS.Common.ExtensionMethods;
using Cyvavex.CAS.Common.Messages.Common;
using Cyvavex.CAS.Common.Messages.Client;
using Cyvavex.CAS.Common.Messages.ProductionUtility;
using Cyvavex.CAS.Common.Messages.Tsm;
using Cyvavex.CAS.Common.Messages.Tsm.Model;
using ConsoleAdministratorService.Utilities;
using ConsoleAdministratorService.Configuration;
using NLog;
using Cyvavex.CAS.Common.Utilities.Definitions;


namespace ConsoleAdministratorService.Network.TSM
{
    /// <summary>
    /// One instance exists per accepted TcpClient; the mode flags below are changed only by
    /// ProcessDataReceived and the handlers it calls, all on the read loop in Process.
    /// </summary>
    internal class TSMClient
    {
        #region Events

        /// <summary>
        /// Raised with null args after an IdentifyRequest passes the credential check; this class
        /// sends no reply for it.
        /// </summary>
        internal event EventHandler IdentifyMessageReceived;
        /// <summary>
        /// Raised with the deserialized configuration once at least _uploadConfigSize upload bytes
        /// have been buffered.
        /// </summary>
        internal event EventHandler<PositionConfigurationModel> ConfigurationUpdated;

        /// <summary>
        /// Raised for every LogRequest with no credential or license check.
        /// </summary>
        internal event EventHandler<LogRequest> SendLog;

        /// <summary>
        /// Raised after the license and credential checks pass; this class sends no
        /// ReadDesignResponse on success, so any reply is left to the handler.
        /// </summary>
        internal event EventHandler<TsmReadDesignMessageReceivedEventArgs> ReadTdaMessageReceived;
        /// <summary>
        /// Raised once per read while design data is expected, carrying that read's bytes.
        /// </summary>
        internal event EventHandler<TsmDataReceivedEventArgs> TdaDataReceived;
        /// <summary>
        /// The handler must set Result; Success switches the connection into design-data mode for
        /// message.Length bytes, and whatever Result holds is echoed in a WriteDesignResponse.
        /// </summary>
        internal event EventHandler<TsmWriteDesignMessageReceivedEventArgs> WriteTdaMessageReceived;
        /// <summary>
        /// Raised with null args when the counted design bytes reach the announced size.
        /// </summary>
        internal event EventHandler TdaDataReceiveFinished;

        /// <summary>
        /// The handler sets Result to decide whether the firmware bytes will be accepted, refused,
        /// or skipped because the file already exists.
        /// </summary>
        internal event EventHandler<TsmWriteFirmwareMessageReceivedEventArgs> RemoteInstallationRequestReceived;
        /// <summary>
        /// Raised once per read while firmware bytes remain expected.
        /// </summary>
        internal event EventHandler<TsmDataReceivedEventArgs> InstallerDataReceived;
        /// <summary>
        /// Raised with null args once the remaining firmware length reaches zero or below;
        /// LaunchInstaller follows right after.
        /// </summary>
        internal event EventHandler InstallerDataReceiveFinished;

        /// <summary>
        /// Raised either straight away when the handler reports that the file already exists, or
        /// after all firmware bytes have arrived.
        /// </summary>
        internal event EventHandler<TsmWriteFirmwareMessageReceivedEventArgs> LaunchInstaller;
        internal event EventHandler StartOrRefreshConsoleLauncher;
        internal event EventHandler RestartDevice;

        internal event EventHandler<MessageEventArgs> SendMessageToCSoft;
        #endregion

        #region Delegates
        /// <summary>
        /// Called with no null check on the design, install and restart paths, so it must be
        /// assigned before those requests can arrive.
        /// </summary>
        internal TSMService.LicenseSupportsRemoteManagementDelegate LicenseSupportsRemoteManagement;
        /// <summary>
        /// Called with no null check when a ProcessCapabilityResponse passes the credential check.
        /// </summary>
        internal TSMService.ProcessCapabilityResponseMessageDelegate ProcessCapabilityResponse;
        /// <summary>
        /// Called with no null check when a GenerateCapabilityRequest passes the credential check.
        /// </summary>
        internal TSMService.GenerateCapabilityRequestMessageDelegate GenerateCapabilityRequestMessage;
        /// <summary>
        /// This and the next three getters are invoked directly while building the Read
        /// Configuration reply, so all four must be set.
        /// </summary>
        internal TSMService.GetNetworkSettingsDelegate GetNetworkInterfaces { private get; set; }
        internal TSMService.GetAudioSettingsDelegate GetAudioSettings { private get; set; }
        internal TSMService.GetLicenseSettingsDelegate GetLicenseInfo { private get; set; }
        internal TSMService.StringDelegate GetSerialNumber { private get; set; }
        /// <summary>
        /// Invoked through ?., so if it is unset the response carries a null serial number.
        /// </summary>
        internal TSMService.GetProductionInfoDelegate GetProductionInfo;
        /// <summary>
        /// Invoked through ?., so if it is unset the response carries a null ErrorText.
        /// </summary>
        internal TSMService.SetProductionInfoDelegate SetProductionInfo;
        #endregion

        #region Properties

        /// <summary>
        /// Returns null once the socket reports that it is disconnected, instead of reading
        /// RemoteEndPoint.
        /// </summary>
        internal IPEndPoint RemoteEndpoint => _client.Client.Connected ? _client.Client.RemoteEndPoint as IPEndPoint : null;

        /// <summary>
        /// Null until Process has created the stream.
        /// </summary>
        public SslStream Stream => _sslStream;

        #endregion

        #region Internal Vars

        private readonly NLog.Logger Logger;
        /// <summary>
        /// Length announced by the configuration header, read from its bytes 1 to 4; the upload is
        /// complete when _uploadConfig.Count reaches it.
        /// </summary>
        private UInt32 _uploadConfigSize;
        // Configuration bytes received so far, until _uploadConfigSize have arrived
        private readonly List<byte> _uploadConfig = new List<byte>();
        /// <summary>
        /// Set by a WriteConfiguration request so that the next read is taken as the header rather
        /// than as a message.
        /// </summary>
        private bool _expectConfigHeader;
        /// <summary>
        /// Set after a valid header; later reads are appended to _uploadConfig until the announced
        /// size is reached.
        /// </summary>
        private bool _expectConfigUpload;
        /// <summary>
        /// Created in Process; Send writes to it, so nothing can be sent before Process runs.
        /// </summary>
        private SslStream _sslStream;
        /// <summary>
        /// Cancelled by Close to end the read loop; Process disposes it and sets it to null when it
        /// returns.
        /// </summary>
        private CancellationTokenSource _processLoopCancelToken;
        private TcpClient _client;
        private readonly UtilityManager _utility;
        /// <summary>
        /// Holds the TSM username and password that every credential-checked request is validated
        /// against.
        /// </summary>
        private CSoftClientSettings _settings;

        #endregion

        #region Internal - TDA Vars

        /// <summary>
        /// True from a successful write-design request until the counted bytes reach
        /// _expectedTdaDataSize.
        /// </summary>
        private bool _expectTdaData;
        /// <summary>
        /// Taken from the request's Length, for example 1000 when a 1000-byte design follows.
        /// </summary>
        private long _expectedTdaDataSize;
        /// <summary>
        /// Running total of design bytes received; reset to 0 when the transfer ends.
        /// </summary>
        private long _expectedTdaDataRead;

        #endregion

        #region Internal - Install Firmware Vars

        /// <summary>
        /// Any positive value routes reads to firmware handling; it is decremented per read and can
        /// drop below zero if the last read holds extra bytes.
        /// </summary>
        private long _expectedRemainingFirmwareDataLength;
        /// <summary>
        /// Kept so the LaunchInstaller args can be rebuilt when the firmware data finishes
        /// arriving.
        /// </summary>
        private RemoteInstallationRequest _lastReceivedRemoteInstallRequest;

        #endregion

        /// <summary>
        /// Only stores its arguments; nothing is read from or written to the socket until Process
        /// is called.
        /// </summary>
        internal TSMClient(NLog.Logger logger, UtilityManager utility, CSoftClientSettings settings, TcpClient tcpClient)
        {
            Logger = logger;
            _utility = utility;
            _settings = settings;

            _client = tcpClient;
            
            // Its token is what Close cancels to stop the wait inside Process.
            _processLoopCancelToken = new CancellationTokenSource();
        }

        /// <summary>
        /// Cancelling makes the pending WithCancellation wait in Process throw
        /// OperationCanceledException, which breaks the read loop.
        /// </summary>
        internal void Close()
        {
            Logger.Info($"{this}: Closing");
            _processLoopCancelToken.CancelAndWait();
            Logger.Info($"{this}: Close() complete");
        }

        /// <summary>
        /// Runs the TLS handshake, then reads until cancel, peer close or stream failure; it
        /// returns true on every path.
        /// </summary>
        internal async Task<bool> Process(X509Certificate certificate)
        {
            Logger.Info($"{this}: Starting Process()");

            //Init SSL Stream
            _sslStream = new SslStream(_client.GetStream(), false, null, null, EncryptionPolicy.RequireEncryption);
            // Stays NotClosing unless the handshake fails, the peer closes, or an IO or disposed
            // error ends the loop.
            ClientConnectionState clientState = ClientConnectionState.NotClosing;
            try
            {
                // Runs synchronously with the certificate as the server identity; the peer's
                // certificate is not requested.
                _sslStream.AuthenticateAsServer(certificate);
                Logger.Info($"Client {{{_client.Client.RemoteEndPoint as IPEndPoint}}} connected - authentication complete");

                // The 5000 ms read timeout is replaced just below; the write timeout stays in
                // force for every Send.
                _sslStream.ReadTimeout = 5000;
                _sslStream.WriteTimeout = 5000;
            }
            catch (Exception e) when (e is System.IO.IOException || e is AuthenticationException)
            {
                Logger.Error(e.Message);
                Logger.Error($"Client {{{_client.Client.RemoteEndPoint as IPEndPoint}}} io failure. Closing connection");
                // After a failed handshake the state is set to closing, so the read loop never
                // runs.
                _sslStream.Close();
                clientState = ClientConnectionState.ConnectionClosingConnectionAcceptClosed;
            }

            // An infinite read timeout stops an idle but connected peer from being dropped; ending
            // the wait is left to the cancellation token.
            if (clientState == ClientConnectionState.NotClosing)
                _sslStream.ReadTimeout = System.Threading.Timeout.Infinite;

            //Perform switch between basic command protocol and message protocol
            //Detect expected client close
            while (clientState == ClientConnectionState.NotClosing)
            {
                try
                {
                    // A fresh 20480-byte buffer is used for each read and trimmed to the count
                    // actually read, so ProcessDataReceived gets exactly one read's bytes.
                    byte[] receiveBuffer = new byte[20480];
                    try
                    {
                        var readTask = _sslStream.ReadAsync(receiveBuffer, 0, receiveBuffer.Length);
                        // Lets Close end the wait even while no data arrives; Result is read only
                        // after this await finishes.
                        await readTask.WithCancellation(_processLoopCancelToken.Token);
                        // Zero bytes means the peer closed its side of the stream, which ends the
                        // loop.
                        if (readTask.Result > 0)
                        {
                            Array.Resize(ref receiveBuffer, readTask.Result);
                            ProcessDataReceived(receiveBuffer);
                        }
                        else
                        {
                            clientState = ClientConnectionState.ConnectionClosingConnectionAcceptClosed;
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // A cancel leaves clientState as NotClosing, which is what the final log
                        // line shows in that case.
                        break;
                    }
                    catch (SocketException e)
                    {
                        // A SocketException is only logged, and the loop goes on to the next read.
                        Logger.Error(e.Message);
                    }
                }
                catch (System.IO.IOException e)
                {
                    // Also catches IOExceptions thrown by Send inside ProcessDataReceived, so a
                    // failed reply ends the connection.
                    Logger.Error($"{this}: Process() io exception. Ending Process(). Message={e.Message}");
                    clientState = ClientConnectionState.ConnectionClosingConnectionAcceptClosed;
                    break;
                }
                catch (ObjectDisposedException e)
                {
                    Logger.Error(e.Message);
                    Logger.Error($"{this}: Process() object disposed exception. Ending Process()");
                    clientState = ClientConnectionState.ConnectionClosingConnectionAcceptClosed;
                    break;
                }
            }

            Logger.Info($"{this}: Process() ending. Client State={clientState}");
            // Disposed here, once the loop has stopped waiting on it.
            _processLoopCancelToken.Dispose();
            _processLoopCancelToken = null;
            return true;
        }

        /// <summary>
        /// Checks one mode per read in a fixed priority: header, config upload, design data,
        /// firmware data, then message parsing.
        /// </summary>
        private void ProcessDataReceived(byte[] bytes)
        {
            if (_expectConfigHeader)
            {
                _expectConfigHeader = false;

                // A header needs 5 bytes, one leading byte followed by a 4-byte length; a shorter
                // read clears the header flag without setting the upload flag, so normal parsing
                // resumes.
                if (bytes.Length < 5)
                {
                    Logger.Error($"{this}: Header Message too short. Length={bytes.Length}");
                    return;
                }

                _expectConfigUpload = true;

                Byte[] configLength = new byte[4];
                // Bytes 1 to 4 hold the length; for example, a read of 5 + N bytes gives the
                // length from bytes 1 to 4 and passes the remaining N bytes on as upload data.
                Array.Copy(bytes, 1, configLength, 0, 4);
                _uploadConfigSize = Converter.GetUInt(configLength, 0);

                Logger.Info($"{this}: Header Message Received");
                // Cleared so bytes from an earlier upload are never counted toward this one.
                _uploadConfig.Clear();
                // The configuration may follow the header in the same read
                if (bytes.Length > 5)
                    ProcessDataReceived(bytes[5..]);
            }
            else if (_expectConfigUpload)
            {
                // A large configuration comes in several reads
                _uploadConfig.AddRange(bytes);
                // Returns until enough bytes arrive; for example, with a size of 50000 and reads
                // of 20480 bytes, the third read completes the upload.
                if (_uploadConfig.Count < _uploadConfigSize)
                    return;

                Logger.Info($"{this}: Obtained Upload Config File");
                _expectConfigUpload = false;
                // Only the announced number of bytes is deserialized; with a size of 100 and 130
                // buffered bytes, the first 100 are used.
                int configSize = (int)Math.Min(_uploadConfigSize, (uint)_uploadConfig.Count);
                Byte[] config = new byte[configSize];
                _uploadConfig.CopyTo(0, config, 0, configSize);
                var tsmConfiguration = TSMConfigurationBuilder.Deserialize(config);
                ConfigurationUpdated?.Invoke(this, tsmConfiguration);
            }
            else if (_expectTdaData)
            {
                // Each read is copied into a new list, so handlers may keep it after the buffer is
                // reused.
                List<byte> residualCharsList = new List<byte>();
                residualCharsList.AddRange(bytes);
                // The whole read is counted and forwarded as design data, even when it holds more
                // bytes than were announced.
                _expectedTdaDataRead += bytes.Length;
                OnTdaDataReceived(residualCharsList);

                // Check if we are done.
                if (_expectedTdaDataRead >= _expectedTdaDataSize)
                {
                    // Resetting all three fields lets the next read be parsed as a message again.
                    _expectTdaData = false;
                    _expectedTdaDataRead = 0;
                    _expectedTdaDataSize = 0;
                    OnTdaDataReceivedFinished();
                }
            }
            else if (_expectedRemainingFirmwareDataLength > 0)
            {
                List<byte> residualCharsList = new List<byte>();
                residualCharsList.AddRange(bytes);
                OnFirmwareDataReceived(residualCharsList);

                // For example, with a length of 1000 and reads of 600 and 400, the value goes 400
                // then 0, and the finish handlers run.
                _expectedRemainingFirmwareDataLength -= bytes.Length;

                // Check if we are done.
                if (_expectedRemainingFirmwareDataLength <= 0)
                {
                    // Once the value is zero or below, later reads fall through to message parsing
                    // again.
                    OnFirmwareDataReceivedFinished();
                }
            }
            else
            {

                // The whole read is parsed as one message; the type of the result selects the
                // branch below.
                var message = TsmMessageParser.ParseTsmMessage(bytes);
                if (message is TsmDeviceRequest tsmDeviceRequest)
                {
                    if (tsmDeviceRequest.ValidateCredentials(_settings.TsmConnectionSettings.Username,
                        _settings.TsmConnectionSettings.Password))
                    {
                        switch (tsmDeviceRequest.CommandOption)
                        {
                            case TsmDeviceRequest.CommandOptions.ReadConfiguration:
                                Logger.Info("Received Read Config Request");
                                // A null serial number is reported as "N/A".
                                var configurationData = TSMConfigurationBuilder.GenerateConfiguration(_settings,
                                    GetNetworkInterfaces(), GetAudioSettings(), GetLicenseInfo(),
                                    GetSerialNumber() ?? "N/A");

                                Logger.Info("Sending Read Config Response");
                                // The reply is two writes: a status message carrying the
                                // configuration length, then the raw configuration bytes.
                                Send(new TsmConfigurationMessage(TsmConfigurationMessage.ErrorCode.Success,
                                    configurationData.Length).Data);
                                Logger.Info($"Sending configuration. ConfigSize={configurationData.Length}");
                                Send(configurationData);
                                break;
                            case TsmDeviceRequest.CommandOptions.WriteConfiguration:
                                Logger.Info("Received Write Config Request");
                                // The flag is set before the reply is sent, so the peer's next
                                // read is already treated as the header.
                                _expectConfigHeader = true;
                                Logger.Info("Sending Write Config Response");
                                Send(new TsmConfigurationMessage(TsmConfigurationMessage.ErrorCode.Success, 0).Data);
                                break;
                            default:
                                Logger.Info("Received unexpected TSM message type " + tsmDeviceRequest.CommandOption);
                                Send(new TsmConfigurationMessage(
                                    TsmConfigurationMessage.ErrorCode.UnrecognizedMessage, 0).Data);
                                break;
                        }
                    }
                    else
                    {
                        // Any command is refused here when the credentials fail, before its
                        // command option is looked at.
                        Send(new TsmConfigurationMessage(TsmConfigurationMessage.ErrorCode.InvalidCredentials, 0).Data);

                    }
                }
                else if (message is ReadDesignRequest tdaReadDesignRequest)
                {
                    // The license is checked before the credentials, so an unlicensed device
                    // reports Unsupported even for bad credentials.
                    if (LicenseSupportsRemoteManagement())
                    {
                        if (tdaReadDesignRequest.ValidateCredentials(_settings.TsmConnectionSettings.Username,
                            _settings.TsmConnectionSettings.Password))
                        {
                            OnTdaDesignReadRequestReceived(tdaReadDesignRequest);
                        }
                        else
                        {
                            Send(new ReadDesignResponse(TsmTdaStatus.BadAuthorization, "", null));
                        }
                    }
                    else
                    {
                        Send(new ReadDesignResponse(TsmTdaStatus.Unsupported, "", null));
                    }
                }
                else if (message is WriteDesignRequest tdaWriteDesignRequest)
                {
                    if (LicenseSupportsRemoteManagement())
                    {
                        if (tdaWriteDesignRequest.ValidateCredentials(_settings.TsmConnectionSettings.Username,
                            _settings.TsmConnectionSettings.Password))
                        {
                            // Design writes are refused while the default username and password
                            // are still configured, even when they match.
                            if (!_settings.TsmConnectionSettings.AreUsingDefaultUsernameAndPassword())
                            {
                                // The WriteDesignResponse for this case is sent from
                                // OnTdaWriteDesignMessage after its handler runs.
                                OnTdaWriteDesignMessage(tdaWriteDesignRequest);
                            }
                            else
                            {
                                Send(new WriteDesignResponse(TsmTdaStatus.DefaultUsernameAndPassword));
                            }
                        }
                        else
                        {
                            Send(new WriteDesignResponse(TsmTdaStatus.BadAuthorization));
                        }
                    }
                    else
                    {
                        Send(new WriteDesignResponse(TsmTdaStatus.Unsupported));
                    }
                }
                else if (message is RemoteInstallationRequest remoteInstallRequest)
                {
                    // Uses the same order as the design requests: license first, then credentials.
                    if (LicenseSupportsRemoteManagement())
                    {
                        if (remoteInstallRequest.ValidateCredentials(_settings.TsmConnectionSettings.Username,
                            _settings.TsmConnectionSettings.Password))
                        {
                            OnWriteFirmwareRequestReceived(remoteInstallRequest);
                        }
                        else
                        {
                            Send(new RemoteInstallationResponse(
                                RemoteInstallationResponse.InstallationErrorCode.AuthError));
                        }
                    }
                    else
                    {
                        Send(new RemoteInstallationResponse(RemoteInstallationResponse.InstallationErrorCode.LicenseDoesNotSupportOperation));

                    }
                }
                else if (message is IdentifyRequest identifyRequest)
                {
                    // Bad credentials are ignored here with no reply, as for the two capability
                    // messages below.
                    if (identifyRequest.ValidateCredentials(_settings.TsmConnectionSettings.Username,
                        _settings.TsmConnectionSettings.Password))
                    {
                        OnIdentifyMessage();
                    }
                }
                else if (message is GenerateCapabilityRequest generateCapabilityRequest)
                {
                    if (generateCapabilityRequest.ValidateCredentials(_settings.TsmConnectionSettings.Username,
                        _settings.TsmConnectionSettings.Password))
                    {
                        // The request's ActivationIDs are passed unchanged to the capability
                        // delegate.
                        OnGenerateCapabilityRequest(generateCapabilityRequest.ActivationIDs);
                    }
                }
                else if (message is Cyvavex.CAS.Common.Messages.Tsm.ProcessCapabilityResponse processCapabilityResponse)
                {
                    if (processCapabilityResponse.ValidateCredentials(_settings.TsmConnectionSettings.Username,
                        _settings.TsmConnectionSettings.Password))
                    {
                        OnProcessCapabilityResponse(processCapabilityResponse.Data);
                    }
                }
                else if (message is RestartDeviceRequest restartDeviceRequest)
                {
                    // License and credentials are checked together; no reply is sent in either
                    // case.
                    if (LicenseSupportsRemoteManagement() &&
                        restartDeviceRequest.ValidateCredentials(_settings.TsmConnectionSettings.Username,
                            _settings.TsmConnectionSettings.Password))
                    {
                        Logger.Info("Processing RestartDeviceRequest");
                        RestartDevice?.Invoke(this, null);
                    }
                }
                else if (message is RestartCSoftRequest restartCSoftRequest)
                {
                    if (LicenseSupportsRemoteManagement() &&
                        restartCSoftRequest.ValidateCredentials(_settings.TsmConnectionSettings.Username,
                            _settings.TsmConnectionSettings.Password))
                    {
                        Logger.Info("Processing RestartCSoftRequest");
                        // The ShutdownRequest is sent to CSoft first, and then the launcher event
                        // is raised to start or refresh it.
                        SendMessageToCSoft?.Invoke(this,
                            new MessageEventArgs(new ShutdownRequest(CsoftRestartBehavior
                                .WaitForEmergencyOcuseCallCompletion)));
                        StartOrRefreshConsoleLauncher?.Invoke(this, EventArgs.Empty);
                    }
                }
                else if (message is ProductionInformationRequest productionInformationReq)
                {
                    if (productionInformationReq.ValidateCredentials(_settings.TsmConnectionSettings.Username,
                        _settings.TsmConnectionSettings.Password))
                    {
                        OnProductionInformationRequestReceived();
                    }
                    else
                    {
                        // Bad credentials get a response carrying "Auth Error" and an empty serial
                        // number.
                        Send(new ProductionInformationResponse { ErrorText = "Auth Error", SerialNumber = "" });
                    }
                }
                else if (message is SetProductionInformationRequest setProductionInformationReq)
                {
                    if (setProductionInformationReq.ValidateCredentials(_settings.TsmConnectionSettings.Username,
                        _settings.TsmConnectionSettings.Password))
                    {
                        OnSetProductionInformationReceived(setProductionInformationReq);
                    }
                    else
                    {
                        Send(new SetProductionInformationResponse { ErrorText = "Auth Error" });
                    }
                }
                else if (message is LogRequest logRequest)
                {
                    // No reply is sent here; answering is left to the SendLog handler.
                    SendLog?.Invoke(this, logRequest);
                }
                else
                {
                    // Any parsed message type not handled above gets the UnrecognizedMessage
                    // status.
                    Send(new TsmConfigurationMessage(TsmConfigurationMessage.ErrorCode.UnrecognizedMessage, 0).Data);
                }
            }
        }

        /// <summary>
        /// Carries the validated read-design request to ReadTdaMessageReceived handlers.
        /// </summary>
        internal class TsmReadDesignMessageReceivedEventArgs : EventArgs
        {
            internal ReadDesignRequest DesignMessage { get; set; }
        }

        /// <summary>
        /// Result is written by the handler and read back after the event returns.
        /// </summary>
        internal class TsmWriteDesignMessageReceivedEventArgs : EventArgs
        {
            internal WriteDesignRequest DesignMessage { get; set; }
            internal TsmTdaStatus Result { get; set; }
        }

        /// <summary>
        /// Carries one read's bytes for a design or firmware data event.
        /// </summary>
        internal class TsmDataReceivedEventArgs : EventArgs
        {
            internal List<byte> Data { get; set; }
        }

        private void OnTdaDesignReadRequestReceived(ReadDesignRequest message)
        {
            Logger.Info("Received Read Design Request");
            ReadTdaMessageReceived?.Invoke(this, new TsmReadDesignMessageReceivedEventArgs
            {
                DesignMessage = message
            });
        }

        /// <summary>
        /// With no handler attached, nothing is sent and design-data mode is not entered.
        /// </summary>
        private void OnTdaWriteDesignMessage(WriteDesignRequest message)
        {
            Logger.Info("Received Write Design Request");
            if (WriteTdaMessageReceived != null)
            {
                var eventArgs = new TsmWriteDesignMessageReceivedEventArgs
                {
                    DesignMessage = message
                };

                WriteTdaMessageReceived(this, eventArgs);
                // Only a Success result arms design-data mode; any other result leaves the flag
                // false and the size at 0.
                _expectTdaData = (eventArgs.Result == TsmTdaStatus.Success);
                _expectedTdaDataSize = _expectTdaData ? message.Length : 0;
                // A Result the handler leaves unset is sent back as the enum's default value.
                Send(new WriteDesignResponse(eventArgs.Result));
            }
        }

        /// <summary>
        /// Result is set by the handler; InstallVersion is not set by the constructor, which copies
        /// only RestartBehavior and the request.
        /// </summary>
        internal class TsmWriteFirmwareMessageReceivedEventArgs : EventArgs
        {
            internal string InstallVersion;
            internal CsoftRestartBehavior RestartBehavior;
            internal RemoteInstallationRequest Message { get; set; }
            internal FirmwareFileCheckResult Result { get; set; }
            /// <summary>
            /// Only ProceedWithDownload, CancelFileAlreadyExists and
            /// CancelVersionIsOlderThanInstalledVersion get a reply in
            /// OnWriteFirmwareRequestReceived.
            /// </summary>
            internal enum FirmwareFileCheckResult
            {
                Unknown,
                ProceedWithDownload,
                CancelFileAlreadyExists,
                CancelVersionIsOlderThanInstalledVersion,
                TSMDoesNotSupportVersionCheck
            }

            internal TsmWriteFirmwareMessageReceivedEventArgs(RemoteInstallationRequest message)
            {
                Message = message;
                RestartBehavior = message.RestartBehavior;
            }
        }

        /// <summary>
        /// Checks the version, stores the request, asks the handler, then sends a response that
        /// matches the handler's Result.
        /// </summary>
        private void OnWriteFirmwareRequestReceived(RemoteInstallationRequest remoteInstallRequest)
        {
            Logger.Info("Received Remote Install Request");

            if (string.IsNullOrEmpty(remoteInstallRequest.InstallVersion))
            {
                // If InstallVersion is empty, the sender does not support version checks
                Send(new RemoteInstallationResponse(RemoteInstallationResponse.InstallationErrorCode.VersionCheckNotSupported));
                return;
            }

            // Keep a record of this in case we need it later
            _lastReceivedRemoteInstallRequest = remoteInstallRequest;

            // With no handler attached, the request is answered with the Other error code further
            // down.
            if (RemoteInstallationRequestReceived != null)
            {
                var eventArgs = new TsmWriteFirmwareMessageReceivedEventArgs(remoteInstallRequest);
                RemoteInstallationRequestReceived?.Invoke(this, eventArgs);
                if (eventArgs.Result == TsmWriteFirmwareMessageReceivedEventArgs.FirmwareFileCheckResult.ProceedWithDownload)
                {
                    Logger.Info("Proceeding with file transfer. Sending OK");
                    // A positive length routes later reads to firmware handling in
                    // ProcessDataReceived.
                    _expectedRemainingFirmwareDataLength = remoteInstallRequest.Length;
                    Send(new RemoteInstallationResponse(RemoteInstallationResponse.InstallationErrorCode.Ok));
                }
                else if (eventArgs.Result == TsmWriteFirmwareMessageReceivedEventArgs.FirmwareFileCheckResult.CancelFileAlreadyExists)
                {
                    Logger.Info("File transfer cancelled - file already exists.");
                    _expectedRemainingFirmwareDataLength = 0;
                    Send(new RemoteInstallationResponse(RemoteInstallationResponse.InstallationErrorCode.FileExists));
                    // No transfer takes place, so the installer is launched at once with the
                    // handler's own args.
                    LaunchInstaller?.Invoke(this, eventArgs);
                }
                else if (eventArgs.Result ==
                         TsmWriteFirmwareMessageReceivedEventArgs.FirmwareFileCheckResult
                             .CancelVersionIsOlderThanInstalledVersion)
                {
                    Logger.Info("File transfer cancelled. Incoming version is older than installed version");
                    // Set to 0 so later reads are parsed as messages.
                    _expectedRemainingFirmwareDataLength = 0;
                    Send(new RemoteInstallationResponse(RemoteInstallationResponse.InstallationErrorCode
                        .InstalledVersionIsHigherThanIncomingVersion));
                }
            }
            else
            {
                // Set to 0 so later reads are parsed as messages.
                _expectedRemainingFirmwareDataLength = 0;
                Send(new RemoteInstallationResponse(RemoteInstallationResponse.InstallationErrorCode.Other));
            }
        }

        /// <summary>
        /// Wraps one read's firmware bytes for InstallerDataReceived handlers.
        /// </summary>
        private void OnFirmwareDataReceived(List<byte> data)
        {
            var eventArgs = new TsmDataReceivedEventArgs
            {
                Data = data
            };

            InstallerDataReceived?.Invoke(this, eventArgs);
        }

        private void OnFirmwareDataReceivedFinished()
        {
            Logger.Info("Firmware Data Receive Finished");
            InstallerDataReceiveFinished?.Invoke(this, null);
            // New args are built from the stored request, so the handler's Result from the
            // original check is not carried over.
            LaunchInstaller?.Invoke(this, new TsmWriteFirmwareMessageReceivedEventArgs(_lastReceivedRemoteInstallRequest));
        }

        private void OnIdentifyMessage()
        {
            // No data is passed, and no reply is sent by this class.
            IdentifyMessageReceived?.Invoke(this, null);
        }



        private void OnGenerateCapabilityRequest(string[] activationIDs)
        {
            Logger.Info($"{this}: Processing GenerateCapabilityRequest");
            // The delegate's result is mapped into the reply: Success stays Success, and every
            // other error type becomes FailureForSomeReason.
            var operationResult = GenerateCapabilityRequestMessage(activationIDs);

            Send(new CapabilityRequest
            {
                Error = (operationResult.Error == FlexeraLicenseWrapper.OperationResult.ErrorType.Success) ? CapabilityRequest.CapabilityRequestResult.Success : CapabilityRequest.CapabilityRequestResult.FailureForSomeReason,
                FeedbackText = operationResult.FeedbackText,
                Data = operationResult.Data
            });
        }

        private void OnProcessCapabilityResponse(byte[] crData)
        {
            Logger.Info($"{this}: Processing ProcessCapabilityResponse");
            // Uses the same mapping as OnGenerateCapabilityRequest, with FeedbackText returned as
            // ErrorText.
            var operationResult = ProcessCapabilityResponse(crData);

            Send(new ProcessCapabilityResponseResponse
            {
                Error = (operationResult.Error == FlexeraLicenseWrapper.OperationResult.ErrorType.Success) ? ProcessCapabilityResponseResponse.CapabilityResponseResult.Success : ProcessCapabilityResponseResponse.CapabilityResponseResult.FailureForSomeReason,
                ErrorText = operationResult.FeedbackText
            });
        }

        /// <summary>
        /// Wraps one read's design bytes for TdaDataReceived handlers.
        /// </summary>
        private void OnTdaDataReceived(List<byte> data)
        {
            var eventArgs = new TsmDataReceivedEventArgs
            {
                Data = data
            };

            TdaDataReceived?.Invoke(this, eventArgs);
        }

        private void OnTdaDataReceivedFinished()
        {
            Logger.Info("TDA Data Receive Finished");
            // Raised once the counted design bytes reach the announced size.
            TdaDataReceiveFinished?.Invoke(this, null);
        }

        private void OnProductionInformationRequestReceived()
        {
            Logger.Info("Processing ProductionInformationRequest");

            // Null when the delegate is unset, and the null is sent as the serial number.
            var serialNumber = GetProductionInfo?.Invoke();
            Send(new ProductionInformationResponse { ErrorText = "", SerialNumber = serialNumber });
        }

        private void OnSetProductionInformationReceived(SetProductionInformationRequest setInfoRequest)
        {
            Logger.Info("Processing SetProductionInformationRequest");

            // The delegate's string, null if it is unset, is returned as ErrorText.
            var result = SetProductionInfo?.Invoke(setInfoRequest.SerialNumber);
            Send(new SetProductionInformationResponse { ErrorText = result });
        }

        /// <summary>
        /// Sends the message's raw Data bytes without the Message wrapping that the MessageBase
        /// overload adds.
        /// </summary>
        internal void Send(TsmConfigurationMessage configMessage)
        {
            Send(configMessage.Data);
        }

        /// <summary>
        /// The message is wrapped in Message and serialized into memory, so it goes out in a single
        /// Write.
        /// </summary>
        internal void Send(MessageBase messageBase)
        {
            var message = new Message(messageBase);
            using (var ms = new System.IO.MemoryStream())
            {
                message.Serialize(ms);
                var buffer = ms.ToArray();
                Send(buffer);
            }
        }

        /// <summary>
        /// Writes synchronously on the calling thread under the 5000 ms write timeout; any
        /// exception goes back to the caller.
        /// </summary>
        private void Send(byte[] data)
        {
            _sslStream.Write(data);
        }

        public override string ToString()
        {
            // Used as the prefix of this class's log lines; ?. gives an empty endpoint if the
            // socket is unset.
            return $"Client{{{_client.Client?.RemoteEndPoint}}}";
        }
    }
}
