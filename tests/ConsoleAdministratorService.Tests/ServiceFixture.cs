using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using ConsoleAdministratorService.Utilities;
using Cyvavex.CAS.Client;
using Cyvavex.CAS.Common.Messages.Client;
using Cyvavex.CAS.Common.Messages.Common;
using Cyvavex.CAS.Common.Utilities.Definitions;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace ConsoleAdministratorService.Tests
{
    /// <summary>
    /// Starts the Atlas stand-in and the service as its Main does, configured to use CMS design
    /// management with touch login against the stand-in on this machine.
    /// </summary>
    public class ServiceFixture
    {
        public static readonly string AtlasData = Path.Combine(Path.GetTempPath(), "atlas-test-data");

        public ServiceFixture()
        {
            Directory.CreateDirectory(Path.Combine(AtlasData, "designs"));
            File.WriteAllLines(Path.Combine(AtlasData, "users.txt"), new[] { "operator secret 1234 Dispatcher" });
            File.WriteAllText(Path.Combine(AtlasData, "ports.txt"), "6001 6002");
            string design = Path.Combine(AtlasData, "Main.veg");
            File.WriteAllText(design, "design");
            var archive = Path.Combine(AtlasData, "designs", "Main.tda");
            File.Delete(archive);
            new FastZip().CreateZip(archive, AtlasData, false, @"\.veg$");
            Task.Run(() => AtlasServer.Program.Main(new[] { AtlasData, "7554" }));

            // the installer makes the settings folder on a position; here the test does, as the README says
            Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Cyvavex Communications", "C-Soft", "Settings"));
            var settings = ConfigReader.ReadConfiguration(true);
            settings.CmsConnectionSettings.ConnectToCMS = true;
            settings.CmsConnectionSettings.ConnectionIP = "127.0.0.1";
            settings.CmsConnectionSettings.AtlasPort = 7554;
            // the position's ports come from Atlas: each run starts from the defaults
            var defaults = new Configuration.CmsConnectionSettings();
            settings.CmsConnectionSettings.AliasPort = defaults.AliasPort;
            settings.CmsConnectionSettings.CryptoSyncPort = defaults.CryptoSyncPort;
            settings.LaunchSettings.UseCMSDesignManagement = true;
            settings.LaunchSettings.LoginBehavior = LoginOption.TouchLogin;
            ConfigWriter.WriteConfiguration(settings, false);
            Start();
        }

        /// <summary>Starts the service as its Main does and waits until it is connected to Atlas.</summary>
        public static void Start()
        {
            typeof(Program).GetMethod("Start", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { null });

            using (var client = new TestClient())
            {
                for (int i = 0; i < 100 && !client.Request<LauncherConfigurationResponse>(new LauncherConfigurationRequest()).Model.ConnectedToCMSAtlas; i++)
                    Thread.Sleep(200);
            }
        }

        /// <summary>
        /// Stops and starts the service without the test's synchronization context, which would
        /// otherwise hold the test until the service's async void loops end.
        /// </summary>
        public static void Restart()
        {
            var context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            try
            {
                typeof(Program).GetMethod("Stop", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
                Start();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(context);
            }
        }
    }

    [CollectionDefinition("Service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }

    /// <summary>A client app on the service's client port, through the client library.</summary>
    public sealed class TestClient : IDisposable
    {
        private readonly ServiceClient _client = new ServiceClient(NLog.LogManager.GetLogger("TestClient"));
        private readonly BlockingCollection<MessageBase> _received = new BlockingCollection<MessageBase>();

        private readonly SemaphoreSlim _connections = new SemaphoreSlim(0);

        public TestClient()
        {
            _client.MessageReceived += (s, e) => _received.Add(e.Message);
            _client.ConnectionCompleted += (s, e) => _connections.Release();
            _client.AutoReconnect = true;
            _ = _client.ConnectAsync();
            WaitForConnection();
        }

        /// <summary>Waits for the client library's next ConnectionCompleted.</summary>
        public void WaitForConnection()
        {
            Assert.True(_connections.Wait(TimeSpan.FromSeconds(10)), "no connection to the service");
            SpinWait.SpinUntil(() => _client.Connected, 1000);
        }

        public void Send(MessageBase message) => _client.Send(message);

        /// <summary>Sends the message and returns the first reply of type T.</summary>
        public T Request<T>(MessageBase message) where T : MessageBase
        {
            Send(message);
            return Next<T>();
        }

        public T Next<T>() where T : MessageBase
        {
            while (_received.TryTake(out var message, TimeSpan.FromSeconds(15)))
            {
                if (message is T reply)
                    return reply;
            }
            throw new TimeoutException("no " + typeof(T).Name);
        }

        public void Dispose() => _client.Close();
    }
}
