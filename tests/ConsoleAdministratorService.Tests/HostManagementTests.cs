using System.IO;
using ConsoleAdministratorService.Utilities;
using Cyvavex.CAS.Common.Messages.Client;
using Xunit;

namespace ConsoleAdministratorService.Tests
{
    public class HostManagementTests
    {
        [Fact]
        public void UpdateReplacesEntriesForTheSameNameAndKeepsOthers()
        {
            var hosts = Path.GetTempFileName();
            File.WriteAllLines(hosts, new[] { "# comment cms", "10.0.0.1 cms", "10.0.0.2 other" });
            HostManagement.HostsPath = hosts;
            var request = new UpdateHostRequest();
            request.HostEntries.Add("10.0.0.9 cms");

            HostManagement.Update(request);

            Assert.Equal(new[] { "# comment cms", "10.0.0.2 other", "10.0.0.9 cms" }, File.ReadAllLines(hosts));
        }
    }
}
