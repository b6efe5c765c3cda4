/*
 * Asks a device to change its network configuration. It carries one entry per interface with its
 * MAC, DHCP flag and static address settings, each written as an XML attribute.
 */
using Cyvavex.CAS.Common.Messages.Common;

namespace Cyvavex.CAS.Common.Messages.Client
{
	public class ChangeNetworkSettingsRequest : MessageBase
	{
        public class NetworkInterface
        {
            [System.Xml.Serialization.XmlAttribute(AttributeName = "MAC")]
            public string MAC { get; set; }

            [System.Xml.Serialization.XmlAttribute(AttributeName = "UseDHCP")]
            public bool UseDHCP { get; set; }

            [System.Xml.Serialization.XmlAttribute(AttributeName = "IP")]
            public string IP { get; set; }

            [System.Xml.Serialization.XmlAttribute(AttributeName = "SubnetMask")]
            public string SubnetMask { get; set; }

            [System.Xml.Serialization.XmlAttribute(AttributeName = "DefaultGateway")]
            public string DefaultGateway { get; set; }
        }

        /// <summary>
        /// Each array item is written as a repeated Interface element directly under the request,
        /// with no wrapping array element; a null array writes none.
        /// </summary>
        [System.Xml.Serialization.XmlElement(ElementName = "Interface")]
        public NetworkInterface[] Interface { get; set; }
    }
}
