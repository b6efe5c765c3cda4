using System;
using System.IO;
using ConsoleAdministratorService.Utilities;
using Cyvavex.CAS.Common.Messages.Client;
using Cyvavex.CAS.Common.Messages.Common;
using Xunit;

namespace ConsoleAdministratorService.Tests
{
    /// <summary>What the service takes from Atlas on its own: the position's ports and design-list changes.</summary>
    [Collection("Service")]
    public class AtlasServiceTests
    {
        [Fact]
        public void PositionPortsFromAtlasAreSaved()
        {
            using (var client = new TestClient())
            {
                // Atlas answers in order, so the position data sent at connection is handled by now
                client.Request<LauncherConfigurationResponse>(new LauncherConfigurationRequest());

                var cms = ConfigReader.ReadConfiguration(false).CmsConnectionSettings;

                Assert.Equal(6001, cms.AliasPort);
                Assert.Equal(6002, cms.CryptoSyncPort);
            }
        }

        [Fact]
        public void NewDesignInAtlasNotifiesTheLoggedInLauncher()
        {
            using (var client = new TestClient())
            {
                client.Request<DesignListMessage>(new LoginMessage { Username = "operator", AuthorizationToken = "1234" });
                var archive = Path.Combine(ServiceFixture.AtlasData, "designs", "Added-" + Guid.NewGuid() + ".tda");
                try
                {
                    File.Copy(Path.Combine(ServiceFixture.AtlasData, "designs", "Main.tda"), archive);

                    client.Next<UpdatedConfigurationNotification>();
                }
                finally
                {
                    File.Delete(archive);
                }
            }
        }
    }
}
