/*
 * Holds one adapter's IPv6 settings: an enable flag, a DHCP flag, and the address, prefix length,
 * link-local address, gateway and three DNS servers as strings. The class has no Equals of its
 * own. The copy constructor and CopyValidParameters both cover every field except IsIPv6Enabled.
 */
namespace Cyvavex.CAS.Common.Network
{
    public class IPv6AdapterInterface
    {
        private bool _ipv6Enable;
        private bool _dhcpEnable;
        private string _unitIpAddress;
        private string _defaultGateway;
        private string _localLinkAddress;
        /// <summary>
        /// The prefix length is stored as text, such as "64", and is compared as text.
        /// </summary>
        private string _subnetPrefixLength;
        private string _dns1;
        private string _dns2;
        private string _dns3;

        /// <summary>
        /// Changed only by direct assignment; neither copying nor merging touches it.
        /// </summary>
        public bool IsIPv6Enabled 
        {
            get
            {
                return _ipv6Enable;
            }

            set
            {
                _ipv6Enable = value;
            }
        }

        public bool DHCPEnable
        {
            get
            {
                return _dhcpEnable;
            }

            set
            {
                _dhcpEnable = value;
            }
        }

        public string DefaultGateway 
        {
            get
            {
                return _defaultGateway;
            }

            set
            {
                _defaultGateway = value;
            }
        }

        public string DNS1 
        {
            get
            {
                return _dns1;
            }

            set
            {
                _dns1 = value;
            }
        }

        public string DNS2 
        {
            get
            {
                return _dns2;
            }

            set
            {
                _dns2 = value;
            }
        }

        public string DNS3 
        {
            get
            {
                return _dns3;
            }

            set
            {
                _dns3 = value;
            }
        }

        public string UnitIpAddress 
        {
            get
            {
                return _unitIpAddress;
            }

            set
            {
                _unitIpAddress = value;
            }
        }

        public string LocalLinkAddress
        {
            get
            {
                return _localLinkAddress;
            }

            set
            {
                _localLinkAddress = value;
            }
        }

        public string SubnetPrefixLength
        {
            get
            {
                return _subnetPrefixLength;
            }

            set
            {
                _subnetPrefixLength = value;
            }
        }

        public IPv6AdapterInterface()
        {
        }

        /// <summary>
        /// A new object from this constructor starts with IsIPv6Enabled false, whatever the source
        /// holds.
        /// </summary>
        public IPv6AdapterInterface(IPv6AdapterInterface info)
        {
            DHCPEnable = info.DHCPEnable;
            UnitIpAddress = info.UnitIpAddress;
            SubnetPrefixLength = info.SubnetPrefixLength;
            LocalLinkAddress = info.LocalLinkAddress;
            DefaultGateway = info.DefaultGateway;
            DNS1 = info.DNS1;
            DNS2 = info.DNS2;
            DNS3 = info.DNS3;
        }

        /// <summary>
        /// Overwrites each of the eight fields it covers whenever the new value differs, nulls
        /// included, and returns true if any changed. Example: if only DNS3 differs, DNS3 is
        /// replaced and true is returned. If all eight match, nothing changes and the result is
        /// false.
        /// </summary>
        internal bool CopyValidParameters(IPv6AdapterInterface newSettings)
        {
            var retVal = false;

            if(DHCPEnable != newSettings.DHCPEnable)
            {
                DHCPEnable = newSettings.DHCPEnable;
                retVal = true;
            }

            if(UnitIpAddress != newSettings.UnitIpAddress)
            {
                UnitIpAddress = newSettings.UnitIpAddress;
                retVal = true;
            }

            // Ordinal text comparison, so "64" and " 64" count as different.
            if(SubnetPrefixLength != newSettings.SubnetPrefixLength)
            {
                SubnetPrefixLength = newSettings.SubnetPrefixLength;
                retVal = true;
            }

            if(LocalLinkAddress != newSettings.LocalLinkAddress)
            {
                LocalLinkAddress = newSettings.LocalLinkAddress;
                retVal = true;
            }

            if(DefaultGateway != newSettings.DefaultGateway)
            {
                DefaultGateway = newSettings.DefaultGateway;
                retVal = true;
            }

            if(DNS1 != newSettings.DNS1)
            {
                DNS1 = newSettings.DNS1;
                retVal = true;
            }

            if(DNS2 != newSettings.DNS2)
            {
                DNS2 = newSettings.DNS2;
                retVal = true;
            }

            if(DNS3 != newSettings.DNS3)
            {
                DNS3 = newSettings.DNS3;
                retVal = true;
            }

            return retVal;
        }
    }
}
