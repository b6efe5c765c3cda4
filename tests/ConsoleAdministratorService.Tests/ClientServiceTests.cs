using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Cyvavex.CAS.Common.Messages.Client;
using Cyvavex.CAS.Common.Messages.Common;
using Cyvavex.CAS.Common.Utilities.Definitions;
using Xunit;

namespace ConsoleAdministratorService.Tests
{
    [Collection("Service")]
    public class ClientServiceTests
    {
        [DllImport("TiproHidApi.dll")]
        private static extern int StubPressKey(ushort usage, byte pressed);

        [Fact]
        public void LauncherConfigurationCarriesTheRolesFromAtlas()
        {
            using (var client = new TestClient())
            {
                var response = client.Request<LauncherConfigurationResponse>(new LauncherConfigurationRequest());

                Assert.True(response.Model.ConnectedToCMSAtlas);
                Assert.Equal(new[] { "Dispatcher" }, response.Model.CMSLaunchSettings.RoleAndPIN.RoleList);
                Assert.Equal(new[] { "operator" }, response.Model.CMSLaunchSettings.RoleAndPIN.UsersInRole);
            }
        }

        [Fact]
        public void LauncherConfigurationRequestsAtTheSameTimeAreBothAnswered()
        {
            using (var first = new TestClient())
            using (var second = new TestClient())
            {
                first.Send(new LauncherConfigurationRequest());
                second.Send(new LauncherConfigurationRequest());

                Assert.Equal(new[] { "Dispatcher" }, first.Next<LauncherConfigurationResponse>().Model.CMSLaunchSettings.RoleAndPIN.RoleList);
                Assert.Equal(new[] { "Dispatcher" }, second.Next<LauncherConfigurationResponse>().Model.CMSLaunchSettings.RoleAndPIN.RoleList);
            }
        }

        [Fact]
        public void UsersOfARoleComeFromAtlas()
        {
            using (var client = new TestClient())
            {
                client.Request<LauncherConfigurationResponse>(new LauncherConfigurationRequest());
                var response = client.Request<UsersByRoleResponse>(new UsersByRoleRequest("Dispatcher"));

                Assert.Equal(new[] { "operator" }, response.Users);
            }
        }

        [Fact]
        public void LoginWithPinListsTheDesigns()
        {
            using (var client = new TestClient())
            {
                var response = client.Request<LoginResponse>(new LoginMessage { Username = "operator", AuthorizationToken = "1234" });
                var designs = client.Next<DesignListMessage>();

                Assert.Equal(LoginResponse.AtlasLoginStatus.Success, response.Result);
                Assert.Equal("Main.tda", Assert.Single(designs.Designs).FileName);
            }
        }

        [Fact]
        public void LoginWithAWrongPinIsRefused()
        {
            using (var client = new TestClient())
            {
                var response = client.Request<LoginResponse>(new LoginMessage { Username = "operator", AuthorizationToken = "9999" });

                Assert.Equal(LoginResponse.AtlasLoginStatus.InvalidCredentials, response.Result);
            }
        }

        [Fact]
        public void DesignFromAtlasIsExtractedForTheLauncher()
        {
            using (var client = new TestClient())
            {
                client.Request<DesignListMessage>(new LoginMessage { Username = "operator", AuthorizationToken = "1234" });
                var response = client.Request<DesignResponse>(new DesignRequestMessage { FileName = "Main.tda" });

                Assert.Equal(DesignResponse.DesignResult.Success, response.Result);
                Assert.Equal("design", File.ReadAllText(response.FileName));
            }
        }

        [Fact]
        public void MissingLocalDesignIsReported()
        {
            using (var client = new TestClient())
            {
                var response = client.Request<DesignResponse>(new DesignRequestMessage { FileName = "/no/such/design.veg" });

                Assert.Equal(DesignResponse.DesignResult.LocalFileDoesNotExist, response.Result);
            }
        }

        [Fact]
        public void InformationDescribesTheDevice()
        {
            using (var client = new TestClient())
            {
                var response = client.Request<InformationResponse>(new InformationRequest());

                Assert.False(string.IsNullOrEmpty(response.TiProSerialNumber));
                Assert.Equal("127.0.0.1", response.CMSConnection.Address);
                Assert.True(response.LaunchInformation.UseCMSDesignManagement);
            }
        }

        [Fact]
        public void ClientReconnectsAfterTheServiceRestarts()
        {
            using (var client = new TestClient())
            {
                client.Request<InformationResponse>(new InformationRequest());

                ServiceFixture.Restart();
                client.WaitForConnection();

                Assert.False(string.IsNullOrEmpty(client.Request<InformationResponse>(new InformationRequest()).TiProSerialNumber));
            }
        }

        [Fact]
        public void NetworkSettingsChangeIsRefusedWithoutAdministratorRights()
        {
            using (var client = new TestClient())
            {
                var info = client.Request<InfoMessage>(new ChangeNetworkSettingsRequest
                {
                    Interface = new[] { new ChangeNetworkSettingsRequest.NetworkInterface { MAC = "00:00:00:00:00:01", UseDHCP = true } }
                });

                Assert.Equal(InfoMessage.MessageString.AdminError, info.Message);
                Assert.False(string.IsNullOrEmpty(client.Request<InformationResponse>(new InformationRequest()).TiProSerialNumber));
            }
        }

        [Fact]
        public void PositionConfigurationChangesAreKept()
        {
            using (var client = new TestClient())
            {
                var model = client.Request<PositionConfigurationResponse>(new PositionConfigurationRequest()).Model;
                // deep enough that request and reply each take several reads
                var directory = Path.Combine(Path.GetTempPath(), "recordings", Path.Combine(Enumerable.Repeat("archive", 3000).ToArray()));
                model.Directory.AudioRecordingDirectory = directory;
                client.Send(new ChangePositionConfigurationRequest { Model = model });

                var response = client.Request<PositionConfigurationResponse>(new PositionConfigurationRequest());
                model.Directory.AudioRecordingDirectory = Path.Combine(Path.GetTempPath(), "recordings");
                client.Send(new ChangePositionConfigurationRequest { Model = model });

                Assert.Equal(directory, response.Model.Directory.AudioRecordingDirectory);
            }
        }

        [Fact]
        public void ResetUsernamePasswordRestoresTheTsmDefaults()
        {
            using (var client = new TestClient())
            {
                var info = client.Request<InfoMessage>(new ResetUsernamePassword());
                var response = client.Request<PositionConfigurationResponse>(new PositionConfigurationRequest());

                Assert.Equal(InfoMessage.MessageString.TsmCredentialReset, info.Message);
                Assert.Equal("admin", response.Model.TSM.Username);
            }
        }

        [Fact]
        public void AtlasConnectionStateIsSentToSubscribers()
        {
            using (var client = new TestClient())
            {
                var update = client.Request<ConnectionStateUpdate>(new ConnectionStateSubscriptionRequest { Target = ConnectionStateSubscriptionTarget.Atlas });

                Assert.Equal(ConnectionState.Connected, update.State);
            }
        }

        [Fact]
        public void HardwareKeysAreSentToSubscribers()
        {
            using (var client = new TestClient())
            {
                client.Send(new HardwareKeyEventSubscriptionRequest { Active = true });
                client.Request<ConnectionStateUpdate>(new ConnectionStateSubscriptionRequest { Target = ConnectionStateSubscriptionTarget.Atlas });
                StubPressKey(183, 1);
                var key = client.Next<HardwareKeyPressedEvent>();
                StubPressKey(186, 1);

                Assert.Equal("7", key.Key);
                Assert.Equal(HardwareKeyPressedEvent.KeyState.Down, key.State);
                Assert.Equal("*", client.Next<HardwareKeyPressedEvent>().Key);
            }
        }
    }
}
