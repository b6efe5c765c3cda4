using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cyvavex.CAS.Common.Messages.Client;
using Cyvavex.CAS.Common.Messages.Common;
using Cyvavex.CAS.Common.Messages.Tsm.Model;
using Cyvavex.CAS.Common.Network;
using Xunit;

namespace ConsoleAdministratorService.Tests
{
    /// <summary>The shared messages and settings of part 001.</summary>
    public class CommonTests
    {
        [Fact]
        public void MessagesAreReadWhole()
        {
            var bom = Encoding.UTF8.GetPreamble();
            var first = new Message(new InformationRequest()).Serialize();
            var second = new Message(new LauncherConfigurationRequest()).Serialize();

            // each message of a stream may begin with a byte order mark
            var stream = bom.Concat(first).Concat(bom).Concat(second).ToArray();
            Assert.Equal(new[] { "InformationRequest", "LauncherConfigurationRequest" }, Message.Deserialize(stream).Select(m => m.GetType().Name));

            // a message split across reads waits for its rest
            var received = new List<byte>(first.Take(10));
            Assert.False(Message.TryTake(received, out _));
            received.AddRange(first.Skip(10).Concat(second.Take(10)));
            Assert.True(Message.TryTake(received, out var message));
            Assert.IsType<InformationRequest>(message);
            Assert.Equal(second.Take(10), received);
        }

        [Fact]
        public void CopiesKeepEveryFieldAndOwnTheirSettings()
        {
            var adapter = new AdapterInterface { AdapterName = "eth0", MACAddress = "00:01", AdapterDescription = "Onboard", AdapterType = "Ethernet" };
            adapter.IPv4Interface.UnitIpAddress = "10.0.0.1";
            var settings = new NetworkSettings { AdapterInterfaces = new List<AdapterInterface> { adapter } };
            var position = new PositionConfigurationModel
            {
                CMS = new CMSConnectionConfigurationModel(), TSM = new TSMConfigurationModel(), Directory = new DirectoryConfigurationModel(),
                Launch = new LauncherConfigurationModel { ExecutablePath = "custom.exe" },
                Hardware = new HardwareConfigurationModel { NetworkSettings = settings },
                SerialNumber = "SN-1"
            };

            var copy = new PositionConfigurationModel(position);
            var copiedAdapter = copy.Hardware.NetworkSettings.AdapterInterfaces[0];
            var changed = new AdapterInterface(adapter) { MACAddress = "00:02" };
            changed.IPv4Interface.UnitIpAddress = "10.0.0.2";
            copiedAdapter.CopyValidParameters(changed);
            copy.Hardware.NetworkSettings.CopyValidParameters(new NetworkSettings { AdapterInterfaces = new List<AdapterInterface> { changed } });

            Assert.Equal("SN-1", copy.SerialNumber);
            Assert.Equal("custom.exe", copy.Launch.ExecutablePath);
            Assert.Equal(("Onboard", "Ethernet"), (copiedAdapter.AdapterDescription, copiedAdapter.AdapterType));
            Assert.Equal("10.0.0.2", copiedAdapter.IPv4Interface.UnitIpAddress);
            Assert.Equal("10.0.0.1", adapter.IPv4Interface.UnitIpAddress);
            Assert.Equal(2, copy.Hardware.NetworkSettings.AdapterInterfaces.Count);
            Assert.Single(settings.AdapterInterfaces);
        }
    }
}
