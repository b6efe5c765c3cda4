/*
 * Bridges a TSMServer and a TSMDetectionSocket, both built from the client settings given to the
 * constructor, to the rest of the service. It turns server events into design and firmware file
 * transfers, configuration updates and outward events for the host. A design transfer flows from a
 * write request, which opens a stream in _designFileManager, through data chunks appended to it,
 * to a finish event that extracts the archive and asks C-Soft to shut down. Firmware follows the
 * same path through _firmwareFileManager and _pendingFirmwareInstallationFile, ending in
 * LaunchPendingInstaller. Host code supplies the delegates, most of which are handed straight to
 * the server; the license check is invoked unconditionally by the request handlers, so it has to
 * be assigned before requests arrive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using ConsoleAdministratorService.Configuration;
using ConsoleAdministratorService.Controllers;
using ConsoleAdministratorService.Network.TSM;
using ConsoleAdministratorService.Utilities;
using FlexeraLicenseWrapper;
using ICSharpCode.SharpZipLib.Core;
using NLog;
using Cyvavex.CAS.Common.Messages.Client;
using Cyvavex.CAS.Common.Messages.Common;
using Cyvavex.CAS.Common.Messages.Tsm;
using Cyvavex.CAS.Common.Messages.Tsm.Model;
using Cyvavex.CAS.Common.Network;
using Cyvavex.CAS.Common.Utilities.Definitions;

namespace ConsoleAdministratorService.Microservices
{
    public class TSMService
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly CSoftClientSettings _csoftSettings;
        private readonly TSMServer _tsmServer;
        private readonly UtilityManager _utility;
        private readonly TSMDetectionSocket _detectionSocket;
        /// <summary>
        /// Holds the design download in progress, from the write request through its data chunks to
        /// the finish event, which sets it back to null.
        /// </summary>
        private DesignFileManager _designFileManager;
        /// <summary>
        /// Holds the firmware download stream; unlike the design manager it is kept after the
        /// stream closes, so LaunchPendingInstaller can run the installer from it.
        /// </summary>
        private FirmwareFileManager _firmwareFileManager;
        /// <summary>
        /// Captured from the latest design write request, because SaveVegFileInfo reads it later,
        /// possibly from a background task.
        /// </summary>
        private bool _setTdaAsDefault;
        /// <summary>
        /// Restart behavior of the latest design write request, used by the finish handler when it
        /// sends the shutdown request.
        /// </summary>
        private CsoftRestartBehavior _restartBehavior;

        internal event EventHandler<ConfigurationUpdatedEventArgs> ConfigurationUpdated;
        internal event EventHandler<MessageEventArgs> StopServiceExpected;
        internal event EventHandler<MessageEventArgs> SendMessageToCSoft;
        internal event EventHandler<MessageEventArgs> SendMessageToConsoleAdministratorTool;
        internal event EventHandler StartOrRefreshConsoleLauncher;
        internal event EventHandler RestartDevice;
        /// <summary>
        /// A plain delegate field rather than an event, so code that can reach it can assign it as
        /// well as subscribe.
        /// </summary>
        internal EventHandler<LogRequest> SendLogEvent;

        /// <summary>
        /// Installer file waiting to be launched; an empty string means none, which
        /// LaunchPendingInstaller tests by length.
        /// </summary>
        private string _pendingFirmwareInstallationFile = "";
        private GetAudioSettingsDelegate _getAudioSettings;

        private LicenseSupportsRemoteManagementDelegate _checkLicenseSupportsRemoteManagement;
        /// <summary>
        /// Builds and subscribes to both sockets but starts neither; Start must be called before
        /// any traffic is handled.
        /// </summary>
        public TSMService(CSoftClientSettings config)
        {
            _csoftSettings = config;
            _utility = new UtilityManager();
            _detectionSocket = new TSMDetectionSocket(config.TsmConnectionSettings,
                config.HardwareSettings.NetworkSettings);
            // The position name is fetched on each request, so a name changed by a later
            // configuration update is picked up without rebuilding the socket.
            _detectionSocket.GetPositionName = GetPositionName;
            _tsmServer = new TSMServer(_utility, config);
            _tsmServer.IdentifyMessageReceived += SendCSoftIdentifyRequest;
            _tsmServer.ConfigurationUpdated += ConfigurationUpdatedHandler;
            _tsmServer.ReadTdaMessageReceived += readTdaMessageHandler;
            _tsmServer.TdaDataReceived += TdaDataReceivedHandler;
            _tsmServer.WriteTdaMessageReceived += writeTdaMessageHandler;
            _tsmServer.TdaDataReceiveFinished += TdaDataReceiveFinishedEventHandler;
            _tsmServer.RemoteInstallationRequestReceived += TsmServer_RemoteInstallationRequestReceived;
            _tsmServer.InstallerDataReceived += TsmServer_InstallerDataReceived;
            _tsmServer.InstallerDataReceiveFinished += TsmServer_InstallerDataReceiveFinished;
            _tsmServer.LaunchInstaller += TsmServer_LaunchInstaller;
            _tsmServer.StartOrRefreshConsoleLauncher += TsmServer_StartOrRefreshConsoleLauncher;
            _tsmServer.SendMessageToCSoft += TsmServer_SendMessageToCSoft;
            _tsmServer.RestartDevice += RestartDeviceHandler;
            _tsmServer.SendLog += SendLog;
        }

        internal void Stop()
        {
            // The server is stopped before the detection socket, the reverse of the order used in
            // Start.
            _tsmServer.Stop();
            _detectionSocket.Stop();
        }

        /// <summary>
        /// Answers a design read request from the client that sent it: with a failed license check
        /// it sends LicenseInvalid, with a missing file DesignFileNotFound, both with an empty name
        /// and null data, and otherwise the whole archive read into memory.
        /// </summary>
        private void readTdaMessageHandler(object sender, TSMClient.TsmReadDesignMessageReceivedEventArgs e)
        {
            if (_checkLicenseSupportsRemoteManagement())
            {
                if (string.IsNullOrEmpty(e.DesignMessage.FileName))
                {
                    // An empty name falls back to the last archive written; it is stored into the
                    // message so the response reports the name actually used.
                    e.DesignMessage.FileName = _csoftSettings.LaunchSettings.LastWrittenDesignArchive;
                }

                var fileManager = new DesignFileManager(e.DesignMessage.FileName);
                if (fileManager.FileExists())
                {
                    using (FileStream fileStream = fileManager.OpenReadStream())
                    {
                        var client = sender as TSMClient;
                        byte[] bytes = new byte[fileStream.Length];
                        // The memory stream's capacity is preset to the file length, cast to int,
                        // and the file is copied into it in 64 KiB chunks.
                        using (var memoryStream = new MemoryStream((int)fileStream.Length))
                        {
                            var buffer = new byte[65536];
                            StreamUtils.Copy(fileStream, memoryStream, buffer);
                            bytes = memoryStream.ToArray();
                        }
                        Logger.Info($"Sending ReadDesignResponse. DesignSize={fileStream.Length}");
                        client.Send(new ReadDesignResponse(TsmTdaStatus.Success, e.DesignMessage.FileName, bytes));
                    }
                }
                else
                {
                    (sender as TSMClient).Send(new ReadDesignResponse(TsmTdaStatus.DesignFileNotFound, string.Empty, null));
                }
            }
            else
            {
                (sender as TSMClient).Send(new ReadDesignResponse(TsmTdaStatus.LicenseInvalid, string.Empty, null));
            }
        }

        /// <summary>
        /// Appends one chunk to the stream opened by writeTdaMessageHandler, so that request must
        /// precede any data for the same transfer.
        /// </summary>
        private void TdaDataReceivedHandler(object sender, TSMClient.TsmDataReceivedEventArgs e)
        {
            _designFileManager.WriteDataToStream(e.Data);
        }

        /// <summary>
        /// Decides via e.Result whether the server should receive a design: LicenseInvalid,
        /// AlreadyDownloaded when an existing file matches the announced length and checksum, or
        /// Success after a fresh write stream has been opened.
        /// </summary>
        private void writeTdaMessageHandler(object sender, TSMClient.TsmWriteDesignMessageReceivedEventArgs e)
        {
            if (_checkLicenseSupportsRemoteManagement())
            {
                var designRequest = e.DesignMessage;
                _setTdaAsDefault = designRequest.SetAsDefault;
                _restartBehavior = designRequest.RestartBehavior;
                var fileManager = new DesignFileManager(designRequest.FileName);
                if (fileManager.FileExists())
                {
                    if (fileManager.ValidateChecksum(designRequest.Length, designRequest.Checksum))
                    {
                        e.Result = TsmTdaStatus.AlreadyDownloaded;
                        // Extraction of the already present file runs in the background, so the
                        // handler returns at once with AlreadyDownloaded and no transfer takes
                        // place.
                        Task.Run(() => {
                            // Its own manager: a later write request takes _designFileManager meanwhile
                            var designFileManager = new DesignFileManager(designRequest.FileName);
                            // Returns an empty string when no design file was extracted; in that
                            // case no shutdown is sent and only the cleanup runs.
                            var veg = designFileManager.ExtractTdaFile();
                            if (veg != "")
                            {
                                SaveVegFileInfo(designRequest.FileName, veg);
                                // Removes the Cposi file named after the extracted design without
                                // its extension.
                                DesignDataFileManager.DeleteCposiFile(Logger, Path.GetFileNameWithoutExtension(veg));
                                Logger.Info("Sending C-Soft shutdown message, opening Console Launcher");
                                SendCsoftMessage(new ShutdownRequest(designRequest.RestartBehavior));
                                StartOrRefreshConsoleLauncher?.Invoke(this, EventArgs.Empty);
                            }

                            DesignFileManager.Cleanup();
                        });
                        return;
                    }
                    // An existing file whose length or checksum does not match is deleted before a
                    // new download is started under the same name.
                    fileManager.Delete();
                    e.Result = TsmTdaStatus.Success;
                    _designFileManager = new DesignFileManager(designRequest.FileName);
                    _designFileManager.BeginStreamWrite();
                }
                else
                {
                    e.Result = TsmTdaStatus.Success;
                    _designFileManager = new DesignFileManager(designRequest.FileName);
                    _designFileManager.BeginStreamWrite();
                }
            }
            else
            {
                e.Result = TsmTdaStatus.LicenseInvalid;
            }
        }

        /// <summary>
        /// Runs after the last chunk: extracts the downloaded archive, records it as default if
        /// requested, asks C-Soft to shut down with the restart behavior from the write request,
        /// and then refreshes the console launcher.
        /// </summary>
        private void TdaDataReceiveFinishedEventHandler(object sender, object e)
        {
            // The name is read before the manager is set to null; only the file name part is kept,
            // without its directory.
            var fileName = Path.GetFileName(_designFileManager.FileName);
            var veg = _designFileManager.ExtractTdaFile();
            _designFileManager = null;
            if (veg != "")
            {
                SaveVegFileInfo(fileName, veg);
                Logger.Info("Sending C-Soft shutdown message, opening Console Launcher");
                SendCsoftMessage(new ShutdownRequest(_restartBehavior));
                StartOrRefreshConsoleLauncher?.Invoke(this, EventArgs.Empty);
            }

            // Cleanup runs whether or not extraction produced a design file.
            DesignFileManager.Cleanup();
        }


        /// <summary>
        /// Sets e.Result for a firmware install request; when the license check fails, e.Result is
        /// left untouched.
        /// </summary>
        private void TsmServer_RemoteInstallationRequestReceived(object sender,
            TSMClient.TsmWriteFirmwareMessageReceivedEventArgs e)
        {
            if (_checkLicenseSupportsRemoteManagement())
            {
                if (!string.IsNullOrEmpty(e.Message.InstallVersion))
                {
                    var meta = new ClientMetadata(_csoftSettings);
                    // Only a known installed version ("N/A" means unknown) can veto; a positive
                    // comparison of it against the requested version cancels the request as older
                    // than what is installed.
                    if ((meta.CSoftDottedVersion != "N/A") &&
                        (StringUtility.CompareVersions(meta.CSoftDottedVersion, e.Message.InstallVersion) > 0))
                    {
                        e.Result =
                            TSMClient.TsmWriteFirmwareMessageReceivedEventArgs.FirmwareFileCheckResult
                                .CancelVersionIsOlderThanInstalledVersion;
                        return;
                    }
                }

                var fileManager = new FirmwareFileManager(e.Message.FileName);
                if (fileManager.FileExists())
                {
                    // A matching existing file is not downloaded again, and since the method
                    // returns here, no pending install is recorded for it.
                    if (fileManager.ValidateChecksum(e.Message.Length, e.Message.Checksum))
                    {
                        e.Result =
                            TSMClient.TsmWriteFirmwareMessageReceivedEventArgs.FirmwareFileCheckResult
                                .CancelFileAlreadyExists;
                        return;
                    }

                    fileManager.Delete();
                    e.Result = TSMClient.TsmWriteFirmwareMessageReceivedEventArgs.FirmwareFileCheckResult
                        .ProceedWithDownload;
                    // Recorded so that LaunchPendingInstaller can find the file if the launch has
                    // to wait for C-Soft to exit.
                    _pendingFirmwareInstallationFile = e.Message.FileName;
                    _firmwareFileManager = new FirmwareFileManager(e.Message.FileName);
                    _firmwareFileManager.BeginStreamWrite();
                }
                else
                {
                    e.Result = TSMClient.TsmWriteFirmwareMessageReceivedEventArgs.FirmwareFileCheckResult
                        .ProceedWithDownload;
                    _pendingFirmwareInstallationFile = e.Message.FileName;
                    _firmwareFileManager = new FirmwareFileManager(e.Message.FileName);
                    _firmwareFileManager.BeginStreamWrite();
                }
            }
        }

        private void TsmServer_InstallerDataReceived(object sender, TSMClient.TsmDataReceivedEventArgs e)
        {
            _firmwareFileManager.WriteDataToStream(e.Data);
        }

        private void TsmServer_InstallerDataReceiveFinished(object sender, EventArgs e)
        {
            // Closes only the stream; the manager stays so that it can run the installer later.
            _firmwareFileManager.CloseStream();
        }

        /// <summary>
        /// This method is an event handler that is called when the TSM Client/Server receives an event to launch the installer.
        /// The event is received after the entire package is sent and closed.
        /// If C-Soft is running, this function may call the SendCsoftMessage method with a ShutdownRequest message type, so that the audio process can shutdown.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TsmServer_LaunchInstaller(object sender, TSMClient.TsmWriteFirmwareMessageReceivedEventArgs e)
        {
            if (ApplicationLauncher.IsCSoftRunning())
            {
                if (e.RestartBehavior == CsoftRestartBehavior.CsoftRuntime ||
                    e.RestartBehavior == CsoftRestartBehavior.CsoftGui)
                {
                    Logger.Info("Sending C-Soft Runtime shutdown request");
                    SendCsoftMessage(new ShutdownRequest(e.RestartBehavior));
                }

                // The installer is not started here; it waits as pending until
                // LaunchPendingInstaller is called again by host code.
                _pendingFirmwareInstallationFile = e.Message.FileName;
            }
            else
            {
                _pendingFirmwareInstallationFile = e.Message.FileName;
                LaunchPendingInstaller();
            }
        }

        public void ClearPendingFirmwareInstall()
        {
            _pendingFirmwareInstallationFile = "";
        }

        public bool LaunchPendingInstaller()
        {
            // Returns false when nothing is pending, which makes repeated calls harmless.
            if (0 == _pendingFirmwareInstallationFile.Length)
            {
                return false;
            }
            Logger.Info("Sending C-Soft Service GUI shutdown request");
            // The Console Administrator Tool is asked to shut down before the installer starts.
            SendGUIMessage(new ShutdownRequest(CsoftRestartBehavior.CsoftGui));
            Logger.Info("Launching installer...");
            // No manager exists when the installer was not downloaded during this service
            // instance; one is built from the pending name, which is then cleared. When a manager
            // already exists, the pending name stays set.
            if (_firmwareFileManager == null)
            {
                _firmwareFileManager = new FirmwareFileManager(_pendingFirmwareInstallationFile);
                _pendingFirmwareInstallationFile = "";
            }
            var launchInstaller = _firmwareFileManager.RunInstaller();
            if (launchInstaller)
            {
                // A successful launch tells the host that the service is expected to stop, passing
                // null event args.
                StopServiceExpected?.Invoke(this, null);
            }

            return launchInstaller;
        }

        private void TsmServer_StartOrRefreshConsoleLauncher(object sender, EventArgs e)
        {
            StartOrRefreshConsoleLauncher?.Invoke(sender, e);
        }

        private void TsmServer_SendMessageToCSoft(object sender, MessageEventArgs e)
        {
            SendCsoftMessage(e.Message);
        }

        private void SendCSoftIdentifyRequest(object sender, EventArgs e)
        {
            SendCsoftMessage(new IdentifyRequest());
        }

        /// <summary>
        /// Applies a pushed position configuration: audio changes first, then network changes, then
        /// the merge into the stored settings. Exactly one TsmConfigurationMessage is sent back to
        /// the requesting client.
        /// </summary>
        private void ConfigurationUpdatedHandler(object sender, PositionConfigurationModel updatedConfig)
        {
            // Null if the sender is not a TSMClient.
            var client = sender as TSMClient;
            var audioSettings = GetAudioSettings();
            // Audio changes are skipped when the delegate returns null.
            audioSettings?.ApplyAudioSettingChanges(updatedConfig.Hardware);

            var networkChangesMade = false;
            if (_utility.AreNetworkChangesNeeded(updatedConfig.Hardware.NetworkSettings))
            {
                if (UtilityManager.IsAdmin())
                {
                    Logger.Info("IP Settings Changed");
                    // The Success reply is sent before the adapter settings change.
                    client.Send(new TsmConfigurationMessage(TsmConfigurationMessage.ErrorCode.Success, 0));
                    _utility.ApplyNetworkChanges(updatedConfig.Hardware.NetworkSettings);
                    networkChangesMade = true;
                }
                else
                {
                    Logger.Info("Unable to set network parameters; Admin rights needed.");
                    // Without admin rights the network part is refused, but the other settings are
                    // still merged below.
                    client.Send(new TsmConfigurationMessage(TsmConfigurationMessage.ErrorCode.NeedsElevatedPrivileges,
                        0));
                }
            }
            else
            {
                client.Send(new TsmConfigurationMessage(TsmConfigurationMessage.ErrorCode.Success, 0));
            }

            // Merges the accepted parameters into the settings and describes the changes; applying
            // network changes here forces NetworkChangesRequireRestart to true.
            var updatedConfigEventArgs = _csoftSettings.CopyValidParameters(updatedConfig);
            updatedConfigEventArgs.NetworkChangesRequireRestart |= networkChangesMade;
            if (updatedConfigEventArgs.SettingsChanged)
            {
                ConfigWriter.WriteConfiguration(_csoftSettings, false); // Only write if something changed.
            }

            // Raised even when nothing changed, with the original sender.
            ConfigurationUpdated?.Invoke(sender, updatedConfigEventArgs);
        }

        /// <summary>
        /// Makes the extracted design the default only when the latest write request asked for it;
        /// the archive name and the design path are saved together and written to the
        /// configuration.
        /// </summary>
        private void SaveVegFileInfo(string designArchiveName, string designFilePath)
        {
            if (_setTdaAsDefault)
            {
                Logger.Info("Saving veg info.");
                _csoftSettings.LaunchSettings.LastWrittenDesignArchive = designArchiveName;
                _csoftSettings.LaunchSettings.DefaultFile = designFilePath;
                ConfigWriter.WriteConfiguration(_csoftSettings, true);
            }
        }

        internal delegate OperationResult GenerateCapabilityRequestMessageDelegate(string[] activationIDs);

        internal delegate OperationResult ProcessCapabilityResponseMessageDelegate(byte[] capabilityResponseData);
        public delegate List<AdapterInterface> GetNetworkSettingsDelegate();

        public delegate AudioSettings GetAudioSettingsDelegate();

        public delegate LicenseSettings GetLicenseSettingsDelegate();
        public delegate string StringDelegate();

        internal delegate string GetProductionInfoDelegate();
        internal delegate string SetProductionInfoDelegate(string serialNumber);
        internal delegate bool LicenseSupportsRemoteManagementDelegate();

        /// <summary>
        /// The server is started before the detection socket.
        /// </summary>
        public void Start()
        {
            Logger.Info("Starting TSM microservice sockets");
            _tsmServer.Start();
            _detectionSocket.Start();
        }

        /// <summary>
        /// Wraps the message for subscribers; with none attached the message is dropped silently.
        /// </summary>
        private void SendCsoftMessage(MessageBase message)
        {
            var args = new MessageEventArgs
            {
                Message = message
            };
            SendMessageToCSoft?.Invoke(this, args);
        }

        private void SendGUIMessage(MessageBase message)
        {
            var args = new MessageEventArgs
            {
                Message = message
            };
            SendMessageToConsoleAdministratorTool?.Invoke(this, args);
        }

        /// <summary>
        /// Write-only; the value is stored as the detection socket's GetDeviceLicense.
        /// </summary>
        internal TSMDetectionSocket.GetDeviceTypeDelegate GetDeviceType
        {
            set
            {
                _detectionSocket.GetDeviceLicense = value;
            }
        }

        /// <summary>
        /// The same check is stored locally for the transfer handlers and handed to the server, so
        /// both refuse requests consistently.
        /// </summary>
        internal LicenseSupportsRemoteManagementDelegate CheckLicenseSupportsRemoteManagement
        {
            set
            {
                _checkLicenseSupportsRemoteManagement = value;
                _tsmServer.LicenseSupportsRemoteManagement = value;
            }
        }

        private string GetPositionName()
        {
            return _csoftSettings.HardwareSettings.NetworkSettings.PositionName;
        }

        /// <summary>
        /// Pass-through to the server with no local copy; the getter reads back what the server
        /// holds.
        /// </summary>
        internal GenerateCapabilityRequestMessageDelegate GenerateCapabilityRequestMessage
        {
            get => _tsmServer.GenerateCapabilityRequestMessage;
            set => _tsmServer.GenerateCapabilityRequestMessage = value;
        }

        internal ProcessCapabilityResponseMessageDelegate ProcessCapabilityResponseMessage
        {
            get => _tsmServer.ProcessCapabilityResponse;
            set => _tsmServer.ProcessCapabilityResponse = value;
        }

        public GetNetworkSettingsDelegate GetNetworkAdapters
        {
            set => _tsmServer.GetNetworkInfo = value;
        }

        /// <summary>
        /// Also kept locally because ConfigurationUpdatedHandler calls it to apply audio changes.
        /// </summary>
        public GetAudioSettingsDelegate GetAudioSettings
        {
            get => _getAudioSettings;
            set
            {
                _getAudioSettings = value;
                _tsmServer.GetAudioSettings = value;
            }
        }

        public GetLicenseSettingsDelegate GetLicenseInfo
        {
            set => _tsmServer.GetLicenseInfo = value;
        }

        public StringDelegate GetSerialNumber
        {
            set => _tsmServer.GetSerialNumber = value;
        }

        internal GetProductionInfoDelegate GetProductionInfo
        {
            get => _tsmServer.GetProductionInfo;
            set => _tsmServer.GetProductionInfo = value;
        }

        internal SetProductionInfoDelegate SetProductionInfo
        {
            get => _tsmServer.SetProductionInfo;
            set => _tsmServer.SetProductionInfo = value;
        }

        internal TSMDetectionSocket DeviceDetection => _detectionSocket;

        internal TSMServer Server => _tsmServer;

        /// <summary>
        /// Re-raised with this service as sender and null args, dropping the server's sender.
        /// </summary>
        private void RestartDeviceHandler(object sender, EventArgs e)
        {
            RestartDevice?.Invoke(this, null);
        }

        /// <summary>
        /// Forwards the server's sender unchanged, unlike the restart handler above.
        /// </summary>
        private void SendLog(object sender, LogRequest e)
        {
            SendLogEvent?.Invoke(sender, e);
        }
    }
}
