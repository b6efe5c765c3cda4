/*
 * Hardware configuration model whose only member is the network settings.
 */
using Cyvavex.CAS.Common.Network;

namespace Cyvavex.CAS.Common.Messages.Client.Model
{
    public class HardwareConfigurationModel
    {
        public NetworkSettings Network { get; set; }
    }
}
