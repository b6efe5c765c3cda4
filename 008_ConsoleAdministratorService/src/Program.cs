/*
 * Runs as a Windows service, or as a console process when started interactively, and ties together
 * a hardware interface, a license wrapper and three network microservices (TSM, client and Atlas).
 * Setup builds the hardware interface, reads configuration, constructs the services, wires their
 * events and delegate properties to the static handlers here, and then starts them. A process
 * monitor on csoftruntime reacts when that process closes. Handlers route messages between the
 * services, launch companion applications through ApplicationLauncher, and apply audio, network
 * and device actions. State lives in static fields shared by every handler, and a restart stops
 * all services, waits, then repeats the whole setup.
 */
using ConsoleAdministratorService.Configuration;
using ConsoleAdministratorService.Microservices;
using ConsoleAdministratorService.Network.TSM;
using ConsoleAdministratorService.Utilities;
using FlexeraLicenseWrapper;
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using File = System.IO.File;
using System.Linq;
using System.Management.Automation;
using System.Net.NetworkInformation;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Cyvavex.CAS.Common.Messages.Atlas;
using Cyvavex.CAS.Common.Messages.Client;
using Cyvavex.CAS.Common.Messages.Common;
using Cyvavex.CAS.Common.Messages.Tsm;
using Cyvavex.CAS.Common.Network;
using Cyvavex.CAS.Common.Utilities;
using Cyvavex.CAS.Common.Utilities.Definitions;
using LogoutMessage = Cyvavex.CAS.Common.Messages.Atlas.LogoutMessage;
using TIProInterface;

namespace ConsoleAdministratorService
{
    /// <summary>
    /// Static host: every field and handler is static, so the service wrapper and the interactive
    /// console path share one set of services and one hardware interface.
    /// </summary>
    internal class Program
    {
        #region Entry Point Service Reference
        /// <summary>
        /// Lets the Service Control Manager drive the same Start and Stop used interactively; Main
        /// only runs it when the process is not user-interactive.
        /// </summary>
        public class Service : ServiceBase
        {
            public Service()
            {
                ServiceName = Program.ServiceName;
            }

            protected override void OnStart(string[] args)
            {
                Program.Start(args);
            }

            protected override void OnStop()
            {
                Program.Stop();
            }
        }
        #endregion
        /// <summary>
        /// Shared logger, also passed into the hardware interface, the license wrapper and each
        /// ApplicationLauncher created here.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Name under which the service runs; the Service constructor copies it into ServiceName.
        /// </summary>
        public const string ServiceName = "Cyvavex Console Administrator Service";

        /// <summary>
        /// Created in SetConfigurations and replaced on every restart; handlers read these fields
        /// when they run, so after a restart they reach the newly built instances.
        /// </summary>
        private static AtlasService _atlasService;
        private static TSMService _tsmService;
        private static ClientService _clientService;
        /// <summary>
        /// Stopped last in StopMicroServices, after the three network services, and started first
        /// in StartMicroServices.
        /// </summary>
        private static LicenseInterface _licenseService;

        private static CSoftClientSettings _configuration;
        /// <summary>
        /// Rebuilt by SetConfigurationTipro on each Initialize; many handlers dereference it
        /// without a null check, so it must exist before SetConfigurations runs.
        /// </summary>
        private static TiProInterface _tiproInterface;
        /// <summary>
        /// Created once and kept across restarts; SetConfigurations swaps in fresh event holders on
        /// it and ReadConfiguration reloads its values from the hardware.
        /// </summary>
        private static AudioSettings _audioSettings = new AudioSettings();
        private static LogFileUtility _logFileUtility;
        /// <summary>
        /// Watches the csoftruntime process; its ProcessStateChanged event drives the
        /// pending-installer and deferred relaunch logic.
        /// </summary>
        private static ProcessMonitorUtility _csoftProcessMonitor = new ProcessMonitorUtility("csoftruntime");
        /// <summary>
        /// Set when a restart request could not be delivered while CSoft was still running; the
        /// process monitor handler then launches CSoft with the stored design path once the process
        /// closes, and clears both fields.
        /// </summary>
        private static bool _launchConsoleApplicationOnProcessClose = false;
        private static string _launchConsoleApplicationOnProcessCloseArgument;

        /// <summary>
        /// Chooses between service mode, a one-shot layout update, and an interactive run that
        /// keeps going until Q is pressed.
        /// </summary>
        private static void Main(string[] args)
        {
            if (!Environment.UserInteractive)
            {
                // Run blocks until the service stops; Start is reached through OnStart rather than
                // from here.
                using (var service = new Service())
                    ServiceBase.Run(service);
                return;
            }

            // check for --layoutUpdate command, update layout on console launch
            if (args.Length != 0 && args[0] == "--layoutUpdate")
            {
                // Hiding window for layout update - cmd.console.task will show the application after the update
                NativeMethods.ShowWindow(show: false);

                // Only the hardware interface is built here; no services are constructed or
                // started, so the layout update runs on its own and the process then returns.
                SetConfigurationTipro();
                // Unknown and Venus devices get no layout update; an IP300X, for example, passes
                // this check and UpdateLayoutFile runs.
                if (_tiproInterface != null &&
                    (_tiproInterface.DeviceInterface.HardwareDevice != HardwareDeviceType.Unknown) && 
                    (_tiproInterface.DeviceInterface.HardwareDevice != HardwareDeviceType.Venus))
                {
                    UpdateLayoutFile();
                }
                return;
            }

            // Interactive mode runs the same Start as the service, then blocks on key presses
            // until a Q key ends the loop.
            Start(args);
            ConsoleKeyInfo key;
            do
            {
                key = Console.ReadKey();
            } while (key.Key != ConsoleKey.Q);

        }


        /// <summary>
        /// Called once per process start; restarts go through HandleServiceRestart, which calls
        /// Initialize directly, so the handlers added below are attached only once.
        /// </summary>
        private static void Start(string[] args = null)
        {
            // Builds and starts everything before the handlers are attached, so no network or
            // process event can arrive before the services exist.
            Initialize();

            // Add network change handler
            NetworkChange.NetworkAvailabilityChanged += NetworkAvailabilityChanged;

            // Add process monitor handler and start
            _csoftProcessMonitor.ProcessStateChanged += _csoftProcessMonitor_ProcessStateChanged;
            _csoftProcessMonitor.MonitorProcess();
            return;
        }

        /// <summary>
        /// Order matters: the hardware interface must exist before SetConfigurations, which reads
        /// its audio interface and binds delegates to its device interface, and the services must
        /// be constructed before StartMicroServices starts them.
        /// </summary>
        private static void Initialize()
        {
            SetConfigurationTipro();
            SetConfigurations();
            StartMicroServices();

            if (_tiproInterface != null &&
                (_tiproInterface.DeviceInterface.HardwareDevice != HardwareDeviceType.Unknown) &&
                (_tiproInterface.DeviceInterface.HardwareDevice != HardwareDeviceType.Venus))
            {
                // Starts the launcher on devices other than Unknown and Venus;
                // LaunchConsoleLauncher itself skips the launch when one is already running, so
                // repeated restarts do not open duplicates.
                LaunchConsoleLauncher();
            }
        }

        // Allow MID Layout or App Layout updated to be changed even if this service is not connected to CSoft
        private static void UpdateLayoutFile()
        {
            // Runs the layout tool with a device-specific layout file and the -AUTO flag.
            var appLauncher = new ConsoleAdministratorService.Utilities.ApplicationLauncher(Logger);
            var executablePath = @"C:\TIPRO\MID40\ChangeMe.exe"; 

            // Any device type other than IP300X and IP3018 leaves this empty, and the executable
            // is still launched with an empty argument string.
            string arguments = "";
            if (_tiproInterface.DeviceInterface.HardwareDevice == HardwareDeviceType.IP300X)
            {
                arguments = @"""C:\TIPRO\MID40\IP-300X.lay"" -AUTO";
            }
            else if (_tiproInterface.DeviceInterface.HardwareDevice == HardwareDeviceType.IP3018)
            {
                // The IP3018 picks its layout by whether a sidecar was detected on the hardware.
                if (_tiproInterface.DeviceInterface.SidecarDetected)
                {
                    arguments = @"""C:\TIPRO\MID40\IP-3018-sidecar.lay"" -AUTO";
                }
                else
                {
                    arguments = @"""C:\TIPRO\MID40\IP-3018.lay"" -AUTO";
                }
            }

            // Runs in the service role, as DiskCleanup does, while the other launches here use the
            // user role.
            appLauncher.LaunchApplication(executablePath, arguments, ConsoleAdministratorService.Utilities.ApplicationLauncher.Role.RunAsService);
        }

        /// <summary>
        /// Launches CSoft as the user, optionally opening a design file.
        /// </summary>
        private static void LaunchCSoft(string designPath = "")
        {
            var csoftRunTimePath = _configuration.LaunchSettings.ExecutablePath;
            if (string.IsNullOrEmpty(csoftRunTimePath))
            {
                // Falls back to csoftruntime.exe in the parent of this assembly's folder; for an
                // assembly in C:\App\cas that gives C:\App\csoftruntime.exe.
                csoftRunTimePath = Path.Combine(Directory.GetParent(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location)).FullName, "csoftruntime.exe");
            }

            if (!string.IsNullOrEmpty(csoftRunTimePath))
            {
                var appLauncher = new ConsoleAdministratorService.Utilities.ApplicationLauncher(Logger);
                // The design path is quoted so a path with spaces stays one argument; an empty
                // path starts CSoft with no arguments.
                appLauncher.LaunchApplication(csoftRunTimePath, string.IsNullOrEmpty(designPath) ? "" : designPath.SurroundWithQuotes(), ConsoleAdministratorService.Utilities.ApplicationLauncher.Role.RunAsUser);
            }
            else
            {
                Logger.Info("Unable to locate CSoftRuntime for automatic launch");
            }
        }

        /// <summary>
        /// Always looks in the fixed Program Files (x86) install location and launches the tool as
        /// the user.
        /// </summary>
        private static void LaunchConsoleConfigurationTool()
        {
            var toolPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
                "Cyvavex Communications",
                "Console Configuration Tool",
                "Console Configuration Tool.exe");

            if (!string.IsNullOrEmpty(toolPath))
            {
                var appLauncher = new ConsoleAdministratorService.Utilities.ApplicationLauncher(Logger);
                appLauncher.LaunchApplication(toolPath, "", ConsoleAdministratorService.Utilities.ApplicationLauncher.Role.RunAsUser);
            }
            else
            {
                Logger.Info("Unable to locate Console Configuration Tool.exe for automatic launch");
            }
        }

        /// <summary>
        /// Used to launch the console launcher on CSoft or ClientService connection changes, to refresh
        /// the launcher connection when connection is lost. 
        /// </summary>
        private static void LaunchOrRefreshConsoleLauncher(object sender, EventArgs e)
        {
            // A running launcher only counts as connected if the notification actually reached it;
            // otherwise control falls through to LaunchConsoleLauncher.
            var isLauncherConnected = false;
            if (ConsoleAdministratorService.Utilities.ApplicationLauncher.IsConsoleLauncherRunning())
            {
                Logger.Info($"{nameof(LaunchOrRefreshConsoleLauncher)}(): Sending UpdatedConfigurationNotification...");

                // The delivery result of this send alone decides whether a launch is attempted
                // below.
                isLauncherConnected = _clientService.SendToClient(ClientApplication.ConsoleLauncher, new UpdatedConfigurationNotification());
                // Tells the administrator tool the launcher is connected; this is sent whether or
                // not the notification above was delivered.
                _clientService.SendToClient(ClientApplication.RuntimeManipulationTool, new ConsoleConnectionState(true, csoftClientApplicationType: ClientApplication.ConsoleLauncher));
            }
            if (!isLauncherConnected)
            {
                Logger.Info($"{nameof(LaunchOrRefreshConsoleLauncher)}(): No Console Launcher clients detected. Launching...");

                LaunchConsoleLauncher();
            }
        }

        /// <summary>
        /// Launches the console launcher, provided that it is included in the build. 
        /// </summary>
        private static void LaunchConsoleLauncher()
        {
            // First looks in a launcher folder beside the parent of this assembly's folder.
            var consoleLauncherPath = Path.Combine(
                Directory.GetParent(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location)).FullName, // Mainly for unit tests
                "launcher", // Using folder if installed in CSoft main folder
                "Console Launcher App.exe");

            if (!File.Exists(consoleLauncherPath))
            {
                // Otherwise falls back to the fixed Program Files (x86) install path.
                consoleLauncherPath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
                    "Cyvavex Communications",
                    "C-Soft",
                    "launcher",
                    "Console Launcher App.exe");
            }

            if (File.Exists(consoleLauncherPath))
            {
                // Avoids starting a second launcher instance; the existing one is only logged.
                if (!ConsoleAdministratorService.Utilities.ApplicationLauncher.IsConsoleLauncherRunning())
                {
                    var appLauncher = new ConsoleAdministratorService.Utilities.ApplicationLauncher(Logger);
                    appLauncher.LaunchApplication(consoleLauncherPath, "", ConsoleAdministratorService.Utilities.ApplicationLauncher.Role.RunAsUser);
                }
                else
                {
                    Logger.Info($"{nameof(LaunchConsoleLauncher)}() cancelled - application is already open");
                }
            }
            else
            {
                Logger.Info($"Unable to locate Console Launcher path");
            }
        }

        /// <summary>
        /// Stops the microservices only; the hardware interface and event subscriptions are left as
        /// they are.
        /// </summary>
        private static void Stop()
        {
            StopMicroServices();
        }

        #region Setup
        /// <summary>
        /// Rebuilds configuration, services and their wiring; Initialize runs it on every start and
        /// restart.
        /// </summary>
        private static void SetConfigurations()
        {
            _logFileUtility = new LogFileUtility();

            // Cleared before rebuilding, then ReadConfiguration runs first since every service
            // constructor takes the fresh configuration.
            _atlasService = null;
            _clientService = null;
            _tsmService = null;

            ReadConfiguration();

            _atlasService = new AtlasService(_configuration);

            _tsmService = new TSMService(_configuration);

            // A new license wrapper each time; LicensesChanged restarts the console application
            // through the same handler Atlas and client requests use.
            _licenseService = new FlexeraLicenseWrapper.LicenseInterface(Logger);
            _licenseService.LicensesChanged += StartOrRestartConsoleApplication;

            _tsmService.ConfigurationUpdated += OnConfigurationUpdated;
            _tsmService.StopServiceExpected += HandleServiceStop;
            _tsmService.SendMessageToCSoft += SendMessageToCSoftEvent;
            _tsmService.SendMessageToConsoleAdministratorTool += SendMessageToConsoleAdministratorTool;
            // Delegate properties on TSM are assigned, not added, so TSM calls back into this
            // class on demand for device, license, network and audio data.
            _tsmService.GetDeviceType = GetLicensedDeviceType;
            _tsmService.GetNetworkAdapters = () => GetNetworkInterfaces();
            _tsmService.GetAudioSettings = () => _audioSettings;
            _tsmService.GetLicenseInfo = () => new LicenseSettings(_licenseService.LicensedProductName, _licenseService.AllowLicenseOperations);
            _tsmService.CheckLicenseSupportsRemoteManagement = _licenseService.AllowRemoteManagement;
            // Bound to the current hardware interface instance; a restart rebuilds both this
            // interface and TSM, so the binding stays in step.
            _tsmService.GetSerialNumber = _tiproInterface.DeviceInterface.GetSerialNumber;
            // Reads the serial number at call time and hands it, with the activation IDs, to the
            // license wrapper to build the request.
            _tsmService.GenerateCapabilityRequestMessage = ((string[] activationIDs) => _licenseService.GenerateCapabilityRequest(_tiproInterface.DeviceInterface.GetSerialNumber(), activationIDs));
            _tsmService.ProcessCapabilityResponseMessage = _licenseService.ProcessCapabilityResponse;
            _tsmService.StartOrRefreshConsoleLauncher += LaunchOrRefreshConsoleLauncher;
            _tsmService.RestartDevice += RestartDevice;
            // Production info reads and writes go to the same serial number getter and setter on
            // the device interface.
            _tsmService.GetProductionInfo = _tiproInterface.DeviceInterface.GetSerialNumber;

            _tsmService.SetProductionInfo = _tiproInterface.DeviceInterface.SetSerialNumber;
            _tsmService.SendLogEvent += SendLog;
            _atlasService.SendMessageToConsoleLauncher += SendMessageToConsoleLauncherEvent;
            _atlasService.StartOrRestartConsoleApplication += StartOrRestartConsoleApplication;
            _atlasService.ConnectionStateChanged += OnAtlasConnectionStateChanged;

            // Constructed after Atlas and the license wrapper, which its delegates call into.
            _clientService = new ClientService(_configuration);
            _clientService.GetTiproSerialNumber = _tiproInterface.DeviceInterface.GetSerialNumber;
            // Tuple of licensed device type (never Unknown, see GetLicensedDeviceType), licensed
            // product name, and detected hardware type.
            _clientService.GetDeviceLicense = () => (GetLicensedDeviceType(), _licenseService.LicensedProductName, _tiproInterface.DeviceInterface.HardwareDevice);
            _clientService.LicenseSupportsRemoteManagement = _licenseService.AllowRemoteManagement;
            _clientService.GetAtlasConnectionState = () => _atlasService.IsAtlasConnected();
            _clientService.SendMessageToAtlas += SendMessageToAtlas;
            _clientService.SendMessageToAtlasAndGetResponse = SendMessageToAtlasAndGetResponse;
            _clientService.StartOrRestartConsoleApplication += StartOrRestartConsoleApplication;
            _clientService.StartConsoleConfigurationToolRequestReceived += StartConsoleConfigurationToolRequestReceived;
            _clientService.StartOrRefreshConsoleLauncher += LaunchOrRefreshConsoleLauncher;
            _clientService.ShutdownResponseReceived += ShutdownResponseReceived;
            _clientService.ChangeNetworkSettingsMessageReceived += ChangeNetworkSettingsAndRestart;
            _clientService.ClientAppConnectionStateChanged += OnClientAppConnectionStateChange;
            _clientService.ShutdownDevice += ShutdownDevice;
            _clientService.RestartDevice += RestartDevice;
            _clientService.DiskCleanup += DiskCleanup;
            _clientService.LaunchTouchscreenCalibration += LaunchTouchscreenCalibration;
            _clientService.GetDiskInformation += () => GetDiskInformation();
            _clientService.GetNetworkAdapters += () => GetNetworkInterfaces();
            _clientService.UpdateHostMessageReceived += UpdateHost;

            // Configuration updates from both TSM and the client service land in the same
            // OnConfigurationUpdated handler.
            _clientService.ConfigurationUpdated += OnConfigurationUpdated;

            // A restart runs this again: fresh holders, so that each handler is added once
            _audioSettings.Gooseneck = new AudioSettings.GooseneckMicSettingsChangedEvents();
            _audioSettings.Handset = new AudioSettings.HandsetSettingsChangedEvents();
            // Gooseneck changes go straight to the hardware audio interface through the setters
            // further down.
            _audioSettings.Gooseneck.MicrophoneLevelChanged += SetMicrophoneLevel;
            _audioSettings.Gooseneck.MicrophoneDistanceChanged += SetMicrophoneDistance;
            _audioSettings.Gooseneck.MicrophoneEnvironmentChanged += SetMicrophoneEnvironment;
            _audioSettings.Gooseneck.MicrophoneCompressionChanged += SetMicrophoneCompression;

            _audioSettings.Handset.MicrophoneLevelChanged += SetHandsetMicrophoneLevel;
            _audioSettings.Handset.MicrophoneDistanceChanged += SetHandsetMicrophoneDistance;
            _audioSettings.Handset.MicrophoneEnvironmentChanged += SetHandsetMicrophoneEnvironment;
            _audioSettings.Handset.MicrophoneCompressionChanged += SetHandsetMicrophoneCompression;
            _audioSettings.Handset.SpeakerLevelChanged += SetHandsetSpeakerLevel;
        }

        /// <summary>
        /// A refused shutdown clears the firmware install TSM was holding; an accepted one leaves
        /// it pending, so when CSoft closes the process monitor handler's LaunchPendingInstaller
        /// call can run it.
        /// </summary>
        private static void ShutdownResponseReceived(object sender, ClientServiceMessageEventArgs e)
        {
            // The cast expects this event to carry a ShutdownResponse; any other message type
            // throws InvalidCastException.
            var shutdown = (ShutdownResponse)e.Message;
            if (!shutdown.Response)
            {
                _tsmService.ClearPendingFirmwareInstall();
            }
        }

        /// <summary>
        /// Queries the current adapter settings on each call; nothing is cached between calls.
        /// </summary>
        private static List<AdapterInterface> GetNetworkInterfaces()
        {
            var network = new NetworkManagement();
            return network.GetAdapterIPSettings();
        }

        /// <summary>
        /// Builds a fresh hardware interface on each call and subscribes to its key presses;
        /// Initialize calls it on every restart.
        /// </summary>
        private static void SetConfigurationTipro()
        {
            _tiproInterface = new TIProInterface.TiProInterface(Logger);
            _tiproInterface.Initialize();
            _tiproInterface.KeyInterface.DTMFKeyPressed += TiproKeyInterface_DTMFKeyPressed;
        }

        /// <summary>
        /// Handle restart for network change - attempts restart if primary adapter is connected to network. 
        /// </summary>
        private static void NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            // Only regaining the network triggers a restart; losing it is ignored.
            if (e.IsAvailable)
            {
                // CSoft is restarted only on IP300X and IP3018 devices; other types restart just
                // the services.
                var restartCSoft = _tiproInterface.DeviceInterface.HardwareDevice == HardwareDeviceType.IP300X ||
                    _tiproInterface.DeviceInterface.HardwareDevice == HardwareDeviceType.IP3018;

                Logger.Info("Network change detected. Restarting service" + (restartCSoft ? " and console software" : ""));
                // Runs synchronously inside the event handler, including the 4-second wait in
                // HandleServiceRestart.
                HandleServiceRestart(null, restartCSoft);
            }
        }

        private static void ReadConfiguration()
        {
            _configuration = ConfigReader.ReadConfiguration(true);
            // A blank primary adapter name is filled in with a best guess and written back, so
            // later restarts read a set value and skip this step.
            if (string.IsNullOrEmpty(_configuration.HardwareSettings.NetworkSettings.PrimaryAdapterName))
            {
                Logger.Debug("PrimaryAdapterName is not set. Finding most likely adapter...");
                _configuration.HardwareSettings.NetworkSettings.PrimaryAdapterName = NetworkInterfaceUtility.GetMostLikelyPrimaryAdapterName();
                ConfigWriter.WriteConfiguration(_configuration, false);
                Logger.Debug($"PrimaryAdapterName set to {_configuration.HardwareSettings.NetworkSettings.PrimaryAdapterName}");
            }

            // Audio values load only when the hardware exposes an audio interface; otherwise
            // _audioSettings keeps whatever it held before.
            if (_tiproInterface.AudioInterface != null)
            {
                Logger.Info("Reading audio settings...");
                _audioSettings.ReadAudioSettings(_tiproInterface.AudioInterface);
                // Doubled braces in these interpolated strings produce literal braces around the
                // logged values.
                Logger.Info($"Gooseneck Microphone: {{Level={_audioSettings.MicrophoneLevel}, Distance={_audioSettings.GooseneckOptimalDistance}, Environment={_audioSettings.GooseneckEnvironment}, Compression={_audioSettings.GooseneckCompression}}}");
                Logger.Info($"Handset Speaker {{Level={_audioSettings.HandsetSpeakerLevel}}}");
                Logger.Info($"Handset Microphone: {{Level={_audioSettings.HandsetMicrophoneLevel}, Distance={_audioSettings.HandsetOptimalDistance}, Environment={_audioSettings.HandsetEnvironment}, Compression={_audioSettings.HandsetCompression}}}");
            }
        }

        /// <summary>
        /// The license wrapper starts first, given the detected hardware type, then TSM, client and
        /// Atlas in that order.
        /// </summary>
        private static void StartMicroServices()
        {
            _licenseService.Start(_tiproInterface.DeviceInterface.HardwareDevice);
            _tsmService.Start();
            _clientService.Start();
            _atlasService.Start();
        }

        /// <summary>
        /// Null-conditional calls let this run before any service was built; the stop order is TSM,
        /// client, Atlas, then license.
        /// </summary>
        private static void StopMicroServices()
        {
            _tsmService?.Stop();
            _clientService?.Stop();
            _atlasService?.Stop();
            _licenseService?.Stop();
        }
        #endregion

        #region CSoft Service Reference
        /// <summary>
        /// Messages are dropped with a warning when Atlas is offline; nothing is queued for later.
        /// </summary>
        private static void SendMessageToAtlas(object sender, ClientServiceMessageEventArgs e)
        {
            if (_atlasService.IsAtlasConnected())
            {
                _atlasService.Send(e.Message);
            }
            else
            {
                Logger.Warn($"Unable to send message {{{e.Message}}} to Atlas (not connected)");
            }
        }

        /// <summary>
        /// Awaits the Atlas request and response; the client service reaches it through its
        /// SendMessageToAtlasAndGetResponse delegate.
        /// </summary>
        private static async Task<object> SendMessageToAtlasAndGetResponse(object sender, MessageBase message)
        {
            return await _atlasService.SendAndGetResponse(sender, message);
        }

        private static void ChangeNetworkSettingsAndRestart(object sender, ClientServiceMessageEventArgs e)
        {
            var request = (ChangeNetworkSettingsRequest)e.Message;
            bool restartRequired = false;

            NetworkManagement adapaterManager = new NetworkManagement();
            var adapters = adapaterManager.GetAdapterIPSettings();

            // Each requested interface is matched to a local adapter by MAC address; unmatched
            // MACs are skipped without a log entry.
            foreach (var @interface in request.Interface)
            {
                var adapter = adapters.Find(ns => ns.MACAddress == @interface.MAC);
                if (adapter != null)
                {
                    // Three cases: enabling DHCP (restart), static values that differ from the
                    // current ones (restart, even if DHCP was on), or turning DHCP off when the
                    // requested values already match the current ones (no restart). DHCP requested
                    // on a DHCP adapter, or equal static values on a static adapter, change
                    // nothing.
                    if (!adapter.IPv4Interface.DHCPEnable && @interface.UseDHCP)
                    {
                        Logger.Info($"Adapter[{adapter.AdapterName} ] Enabling DHCP");
                        restartRequired = true;
                        adapaterManager.NetshEnableDHCP(adapter.AdapterName);
                    }
                    else if (!@interface.UseDHCP && (adapter.IPv4Interface.UnitIpAddress != @interface.IP ||
                        adapter.IPv4Interface.SubnetMask != @interface.SubnetMask ||
                        adapter.IPv4Interface.DefaultGateway != @interface.DefaultGateway))
                    {
                        Logger.Info($"Adapter[{adapter.AdapterName} ] Setting IP/Subnet/Gateway");
                        restartRequired = true;
                        adapaterManager.NetshStaticSetIP(@interface.IP, @interface.SubnetMask, @interface.DefaultGateway, adapter.AdapterName);
                    }
                    else if (!@interface.UseDHCP && adapter.IPv4Interface.DHCPEnable)
                    {
                        // No restart for this adapter; one that an earlier adapter needs still happens
                        Logger.Info($"Adapter[{adapter.AdapterName} ] Disabling DHCP. (no restart needed)");
                        adapaterManager.NetshStaticSetIP(@interface.IP, @interface.SubnetMask, @interface.DefaultGateway, adapter.AdapterName);
                    }
                }
            }

            // When a restart is needed, CSoft is restarted too, whatever the device type.
            if (restartRequired)
            {
                Logger.Info($"Changes complete. Sending C-Soft Shutdown Request and service restart...");
                HandleServiceRestart(null, restartCSoft: true);
            }
        }

        /// <summary>
        /// Acts only on closure; a pending installer takes priority, and when one launches the
        /// deferred relaunch flags stay set for the next closure.
        /// </summary>
        private static void _csoftProcessMonitor_ProcessStateChanged(object sender, bool running)
        {
            if (!running)
            {
                Logger.Info("C-Soft closure detected");
                //Try to launch any pending installer rather than restarting CSoft
                if (!_tsmService.LaunchPendingInstaller())
                {
                    // Restart C-Soft if required
                    if (_launchConsoleApplicationOnProcessClose)
                    {
                        // Clears the flags after launching, so one deferred request relaunches
                        // CSoft only once.
                        LaunchCSoft(_launchConsoleApplicationOnProcessCloseArgument);
                        _launchConsoleApplicationOnProcessClose = false;
                        _launchConsoleApplicationOnProcessCloseArgument = "";
                    }
                }
            }
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Event-shaped wrapper that discards the delivery result of SendMessageToCSoft.
        /// </summary>
        private static void SendMessageToCSoftEvent(object sender, MessageEventArgs e)
        {
            SendMessageToCSoft(sender, e);
        }

        /// <summary>
        /// Returns true only when CSoft is running and the client service reports delivery.
        /// </summary>
        private static bool SendMessageToCSoft(object sender, MessageEventArgs e)
        {
            var messageSent = false;
            if (ConsoleAdministratorService.Utilities.ApplicationLauncher.IsCSoftRunning())
            {
                messageSent = _clientService.SendToClient(ClientApplication.CSoft, e.Message);
            }
            else
            {
                // When CSoft is not running, only a sender that is a RuntimeManipulationTool TCP
                // client gets an error reply; any other sender gets nothing and the result stays
                // false.
                var tcpWrapper = sender as ClientServiceTcpWrapper;
                if (tcpWrapper?.Application == ClientApplication.RuntimeManipulationTool)
                {
                    tcpWrapper.Send(new InfoMessage(InfoMessage.MessageType.Error, InfoMessage.MessageString.DispatchProcessNotRunning));
                }
            }

            return messageSent;
        }

        private static void SendMessageToConsoleLauncherEvent(object sender, MessageEventArgs e)
        {
            _clientService.SendToClient(ClientApplication.ConsoleLauncher, e.Message);
        }

        /// <summary>
        /// Prefers asking a running CSoft to restart itself; if delivery fails, it either defers a
        /// relaunch until the process exits or launches CSoft now.
        /// </summary>
        private static void StartOrRestartConsoleApplication(object sender, RestartMessageEventArgs e)
        {
            var request = new RestartRequest()
            {
                Behavior = e.RestartBehavior,
                DesignFile = e.DesignPath
            };

            // For example: CSoft running and connected receives the RestartRequest; running but
            // not connected stores DesignPath for the process monitor; not running is launched
            // with DesignPath at once.
            if (SendMessageToCSoft(sender, new MessageEventArgs(request)))
            {
                Logger.Info($"Sent {request} message to C-Soft");
            }
            else
            {
                if (ConsoleAdministratorService.Utilities.ApplicationLauncher.IsCSoftRunning())
                {
                    Logger.Debug("C-Soft process still active. Awaiting close...");
                    // Overwrites any earlier deferred path, so the latest request wins.
                    _launchConsoleApplicationOnProcessClose = true;
                    _launchConsoleApplicationOnProcessCloseArgument = e.DesignPath;
                }
                else
                {
                    Logger.Info("C-Soft not running. Launching...");
                    LaunchCSoft(e.DesignPath);
                }
            }
        }

        private static void StartConsoleConfigurationToolRequestReceived(object sender, ClientServiceMessageEventArgs e)
        {
            LaunchConsoleConfigurationTool();
        }

        private static void SendMessageToConsoleAdministratorTool(object sender, MessageEventArgs e)
        {
            _clientService.SendToClient(ClientApplication.RuntimeManipulationTool, e.Message);
        }

        private static void OnConfigurationUpdated(object sender, ConfigurationUpdatedEventArgs ce)
        {
            // Each flag restarts only what it affects, with network changes covering all of them;
            // these restarts go to the thread pool without being awaited, so they can overlap each
            // other and the steps below.
            if ((ce.NetworkChangesRequireRestart) ||
                (ce.AtlasSettingsRequireRestart))
            {
                // Restart Atlas service
                Task.Run(() => _atlasService.Restart());
            }

            if (ce.NetworkChangesRequireRestart)
            {
                // Restart TSM service
                Task.Run(() => _tsmService.Server.Restart());
            }

            if ((ce.NetworkChangesRequireRestart)
                || (ce.TSMDetectionSocketChangesRequireRestart))
            {
                // Restart TSM DetectionSocket service
                Task.Run(() => _tsmService.DeviceDetection.Restart());
            }

            // Records whether the launcher was refreshed here, so the CSoft shutdown step below
            // does not refresh it a second time.
            var launcherRefreshed = false;
            if (ce.LauncherChangesRequireLauncherRestart)
            {
                if (ConsoleAdministratorService.Utilities.ApplicationLauncher.IsConsoleLauncherRunning())
                {
                    // Give time for Atlas connection to be re-established prior to sending new Atlas logon to Launcher
                    // This is so that the launcher connects with the new Atlas details
                    // Prevents Launcher from waiting the full Atlas Automatic reconnection period after closing
                    if (ce.AtlasSettingsRequireRestart)
                    {
                        Task.Delay(500).Wait();
                    }
                    LaunchOrRefreshConsoleLauncher(sender, EventArgs.Empty);
                    launcherRefreshed = true;
                }
            }

            // CSoft is only asked to shut down here; this handler starts no relaunch.
            if ((ce.NetworkChangesRequireRestart || ce.CSoftChangesRequireRestart))
            {
                if (ConsoleAdministratorService.Utilities.ApplicationLauncher.IsCSoftRunning())
                {
                    _clientService.SendToClient(ClientApplication.CSoft, new ShutdownRequest());
                    if (!launcherRefreshed)
                    {
                        LaunchOrRefreshConsoleLauncher(sender, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Order: optional CSoft shutdown and launcher refresh, then stop all services, wait, and
        /// rebuild everything through Initialize.
        /// </summary>
        private static void HandleServiceRestart(object sender, bool restartCSoft)
        {
            if (restartCSoft)
            {
                if (ConsoleAdministratorService.Utilities.ApplicationLauncher.IsCSoftRunning())
                {
                    // Tell CSoft client to shutdown
                    _clientService.SendToClient(ClientApplication.CSoft, new ShutdownRequest());
                }

                // Refresh Launcher (to show transition overlay)
                LaunchOrRefreshConsoleLauncher(sender, EventArgs.Empty);
            }


            // Services are stopped and rebuilt even when restartCSoft is false.
            StopMicroServices();

            // Delay until clients are surely disconnected
            Thread.Sleep(4000);

            // Rebuilds the hardware interface and services, and may launch the launcher again on
            // supported devices.
            Initialize();
        }


        /// <summary>
        /// A TSM stop request stops the microservices only; nothing here ends the hosting process.
        /// </summary>
        private static void HandleServiceStop(object sender, MessageEventArgs e)
        {
            Logger.Info("Stopping Service");
            Stop();
        }

        /// <summary>
        /// Both TSM and the client service get their device type from here, so neither sees
        /// Unknown.
        /// </summary>
        private static DeviceType GetLicensedDeviceType()
        {
            DeviceType deviceLicense = _licenseService.GetDeviceLicense();
            // Default to MidPlus for config tool if unsure
            if (deviceLicense == DeviceType.Unknown)
                deviceLicense = DeviceType.IP024;

            return deviceLicense;
        }

        /// <summary>
        /// Every key event goes to the client service first; the GUI shortcut is Star and Pound
        /// held together, detected on whichever of the two goes down second.
        /// </summary>
        private static void TiproKeyInterface_DTMFKeyPressed(object sender, DTMFKeyPressedEventArgs e)
        {
            _clientService?.HandleHardwareKeyPressed(e);
            // Comparing with true treats missing HardwareSettings as disabled.
            if (_configuration.HardwareSettings?.LaunchConsoleAdministratorServiceGUIKeyComboEnabled == true)
            {
                if (e.State == DTMFKeyPressedEventArgs.KeyState.Down)
                {
                    // Example: Pound held, then Star pressed gives a Star Down event while Pound
                    // reads Down, so the GUI launches; releasing either key does not trigger it.
                    if ((e.Key == DTMFKeyPressedEventArgs.KeyNumber.Star &&
                        _tiproInterface.KeyInterface.GetDTMFKeyState(DTMFKeyPressedEventArgs.KeyNumber.Pound) == DTMFKeyPressedEventArgs.KeyState.Down) ||
                        (e.Key == DTMFKeyPressedEventArgs.KeyNumber.Pound &&
                        _tiproInterface.KeyInterface.GetDTMFKeyState(DTMFKeyPressedEventArgs.KeyNumber.Star) == DTMFKeyPressedEventArgs.KeyState.Down))
                    {
                        Logger.Info("Open Console Administrator Software key combo detected!");
                        LaunchConsoleAdministratorGUI();
                    }
                }
            }
        }

        /// <summary>
        /// Skips the launch if the GUI is already running; the tool sits in a gui folder beside
        /// this assembly.
        /// </summary>
        private static void LaunchConsoleAdministratorGUI()
        {
            if (!ConsoleAdministratorService.Utilities.ApplicationLauncher.IsGUIRunning())
            {
                string toolPath = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), @"gui", "Console Administrator Tool.exe");
                var appLauncher = new ConsoleAdministratorService.Utilities.ApplicationLauncher(Logger);
                appLauncher.LaunchApplication(toolPath, "", ConsoleAdministratorService.Utilities.ApplicationLauncher.Role.RunAsUser);
            }
        }

        private static void RestartDevice(object sender, EventArgs e)
        {
            // Immediate reboot through the Windows shutdown command with a zero-second timeout; no
            // message is sent to clients first.
            Process.Start("shutdown", "/r /t 0");
        }

        private static void ShutdownDevice(object sender, EventArgs e)
        {
            // Immediate power-off through the Windows shutdown command with a zero-second timeout.
            Process.Start("shutdown", "/s /t 0");
        }

        /// <summary>
        /// Runs four cmd commands in the service role, then empties the recycle bin through
        /// PowerShell and deletes design data files.
        /// </summary>
        private static void DiskCleanup(object sender, EventArgs e)
        {
            var appLauncher = new ConsoleAdministratorService.Utilities.ApplicationLauncher(Logger);
            appLauncher.LaunchApplication(@"C:\Windows\System32\cmd.exe", @"/c del /Q C:\Windows\Temp\*", ConsoleAdministratorService.Utilities.ApplicationLauncher.Role.RunAsService);
            appLauncher.LaunchApplication(@"C:\Windows\System32\cmd.exe", @"/c net stop wuauserv", ConsoleAdministratorService.Utilities.ApplicationLauncher.Role.RunAsService);
            appLauncher.LaunchApplication(@"C:\Windows\System32\cmd.exe", @"/c rd /S /Q C:\Windows\SoftwareDistribution", ConsoleAdministratorService.Utilities.ApplicationLauncher.Role.RunAsService);
            appLauncher.LaunchApplication(@"C:\Windows\System32\cmd.exe", @"/c net start wuauserv", ConsoleAdministratorService.Utilities.ApplicationLauncher.Role.RunAsService);
            
            using (var powerShell = PowerShell.Create())
                powerShell.AddCommand("Clear-RecycleBin").AddParameter("-Force").Invoke();

            DesignDataFileManager.DeleteAllCposiFiles(Logger);
        }

        /// <summary>
        /// Each audio setter writes its value to the hardware only when an audio interface exists;
        /// otherwise the change is dropped.
        /// </summary>
        private static void SetMicrophoneLevel(object sender, int e)
        {
            if (_tiproInterface.AudioInterface != null)
            {
                _tiproInterface.AudioInterface.GooseneckMicrophoneLevel = e;
            }
        }

        private static void SetMicrophoneDistance(object sender, int e)
        {
            if (_tiproInterface.AudioInterface != null)
            {
                _tiproInterface.AudioInterface.GooseneckMicrophoneDistance = e;
            }
        }

        private static void SetMicrophoneEnvironment(object sender, int e)
        {
            if (_tiproInterface.AudioInterface != null)
            {
                _tiproInterface.AudioInterface.GooseneckMicrophoneEnvironment = e;
            }
        }

        private static void SetMicrophoneCompression(object sender, bool compressionEnabled)
        {
            if (_tiproInterface.AudioInterface != null)
            {
                _tiproInterface.AudioInterface.GooseneckMicrophoneCompression = compressionEnabled;
            }
        }
        private static void SetHandsetSpeakerLevel(object sender, int e)
        {
            if (_tiproInterface.AudioInterface != null)
            {
                _tiproInterface.AudioInterface.HandsetSpeakerLevel = e;
            }
        }

        private static void SetHandsetMicrophoneLevel(object sender, int e)
        {
            if (_tiproInterface.AudioInterface != null)
            {
                _tiproInterface.AudioInterface.HandsetMicrophoneLevel = e;
            }

        }
        private static void SetHandsetMicrophoneDistance(object sender, int e)
        {
            if (_tiproInterface.AudioInterface != null)
            {
                _tiproInterface.AudioInterface.HandsetMicrophoneDistance = e;
            }
        }

        private static void SetHandsetMicrophoneEnvironment(object sender, int e)
        {
            if (_tiproInterface.AudioInterface != null)
            {
                _tiproInterface.AudioInterface.HandsetMicrophoneEnvironment = e;
            }
        }

        private static void SetHandsetMicrophoneCompression(object sender, bool compressionEnabled)
        {
            if (_tiproInterface.AudioInterface != null)
            {
                _tiproInterface.AudioInterface.HandsetMicrophoneCompression = compressionEnabled;
            }
        }
        #endregion

        private static void LaunchTouchscreenCalibration(object sender, EventArgs e)
        {
            // Touchscreen driver is using elo app monitor with autostart set to OFF. Launching using 
            //  validation mode triggers calibration (normally triggerable on resume from standby, with rno calibration triggering)
            var appLauncher = new ConsoleAdministratorService.Utilities.ApplicationLauncher(Logger);
            appLauncher.LaunchApplication(@"C:\Program Files\Elo Touch Solutions\EloVa.exe", "", ConsoleAdministratorService.Utilities.ApplicationLauncher.Role.RunAsUser); ;
        }

        /// <summary>
        /// Drives that are not ready, such as an empty removable drive, are left out, since reading
        /// their size would throw.
        /// </summary>
        private static List<DiskInformation> GetDiskInformation()
        {
            DriveInfo[] diList = DriveInfo.GetDrives();
            List<DiskInformation> disks = new List<DiskInformation>();
            foreach (var drive in diList)
            {
                if (drive.IsReady)
                {
                    disks.Add(new DiskInformation(drive.Name, drive.VolumeLabel, drive.DriveType, drive.TotalSize, drive.AvailableFreeSpace));
                }
            }

            return disks;
        }

        private static void OnClientAppConnectionStateChange(object sender, ClientService.ConnectionStateChangedEventArgs e)
        {
            Logger.Info("Handling client app connection state changed. {0} Connected={1}", e.Application, e.Connected);

            // Only CSoft and launcher state changes are forwarded to the administrator tool.
            if ((e.Application == ClientApplication.CSoft || e.Application == ClientApplication.ConsoleLauncher))
            {
                // Update connection state with client app
                var clientConnectionState = new ConsoleConnectionState(e.Connected, e.Application);
                var messageEvent = new MessageEventArgs(clientConnectionState);
                SendMessageToConsoleAdministratorTool(sender, messageEvent);
            }

            // If client closes and the client application is no longer connected to the console service,
            // Notify Atlas that the console is logging out
            if (!e.Connected && _atlasService.IsLoggedIn)
            {
                // Logout is sent only when the last of CSoft and the launcher disconnects; a
                // launcher that closed with the ConsoleLauncherSuccessfulLaunch reason never
                // triggers it.
                if (e.Application == ClientApplication.CSoft &&
                  _clientService.IsClientConnected(ClientApplication.ConsoleLauncher) == false)
                {
                    _atlasService.Send(new LogoutMessage());
                }
                else if (e.Application == ClientApplication.ConsoleLauncher &&
                  e.CloseReason != ClientService.ClientApplicationDisconnectionReason.ConsoleLauncherSuccessfulLaunch &&
                  _clientService.IsClientConnected(ClientApplication.CSoft) == false)
                {
                    _atlasService.Send(new LogoutMessage());
                }
            }
        }

        private static void OnAtlasConnectionStateChanged(object sender, AtlasService.ConnectionStateChangedEventArgs e)
        {
            _clientService.HandleAtlasConnectionStateChanged(e.ConnectionState);
        }

        /// <summary>
        /// Casts the sender to TSMClient and replies to it directly; the CSoft log is chosen by the
        /// last launched design file.
        /// </summary>
        private static void SendLog(object sender, LogRequest e)
        {
            var tsmClient = (TSMClient)sender;
            var response = new LogResponse();
            switch (e.Type)
            {
                case LogRequest.LogType.CAS:
                    response.Data = _logFileUtility.GetServiceLog();

                    break;

                case LogRequest.LogType.CASGUI:
                    response.Data = _logFileUtility.GetServiceGuiLog();

                    break;

                case LogRequest.LogType.CSoft:
                    response.Data = _logFileUtility.GetCSoftLog(_configuration.LaunchSettings.LastLaunchedFile);
                    break;

                case LogRequest.LogType.ConsoleLauncher:
                    response.Data = _logFileUtility.GetConsoleLauncherLog();
                    break;

                case LogRequest.LogType.ConsoleConfigurationTool:
                    response.Data = _logFileUtility.GetConsoleConfigurationToolLog();
                    break;

                default:
                    // Unknown log types get an ASCII error text in place of log bytes.
                    response.Data = Encoding.ASCII.GetBytes("Error: Unknown log request");
                    break;
            }

            if (response != null)
            {
                tsmClient.Send(response);
            }
        }

        /// <summary>
        /// Messages that are not an UpdateHostRequest are ignored.
        /// </summary>
        private static void UpdateHost(object sender, ClientServiceMessageEventArgs e)
        {
            if (e.Message is UpdateHostRequest request)
            {
                HostManagement.Update(request);
            }
        }
    }
}
