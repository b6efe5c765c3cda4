using Cyvavex.CAS.Common.Messages.Client;
using Cyvavex.CAS.Common.Messages.Common;
using Xunit;

namespace ConsoleAdministratorService.Tests
{
    [Collection("Service")]
    public class ClientServiceTests
    {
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
    }
}
