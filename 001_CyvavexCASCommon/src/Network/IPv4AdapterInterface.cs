namespace Cyvavex.CAS.Common.Network
{
    public class IPv4AdapterInterface
    {
        private bool _dhcpEnable;
        private string _unitIpAddress;
        private string _subnetMask;
        private string _defaultGateway;
        private string _dns1;
        private string _dns2;
        private string _dns3;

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

        public string SubnetMask 
        {
            get
            {
                return _subnetMask;
            }

            set
            {
                _subnetMask = value;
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

        public IPv4AdapterInterface()
        {
        }

        /// <summary>
        /// Copies all seven fields; strings are immutable, so the new object is independent of the
        /// source.
        /// </summary>
        public IPv4AdapterInterface(IPv4AdapterInterface info)
        {
            DHCPEnable = info.DHCPEnable;
            UnitIpAddress = info.UnitIpAddress;
            SubnetMask = info.SubnetMask;
            DefaultGateway = info.DefaultGateway;
            DNS1 = info.DNS1;
            DNS2 = info.DNS2;
            DNS3 = info.DNS3;
        }

        /// <summary>
        /// This overload does not override object.Equals or GetHashCode, so collections and
        /// object.Equals still compare references. A null adapter throws NullReferenceException.
        /// </summary>
        public bool Equals(IPv4AdapterInterface adapter)
        {
            return DHCPEnable == adapter.DHCPEnable
                   && UnitIpAddress == adapter.UnitIpAddress
                   && SubnetMask == adapter.SubnetMask
                   && DefaultGateway == adapter.DefaultGateway
                   && DNS1 == adapter.DNS1
                   && DNS2 == adapter.DNS2
                   && DNS3 == adapter.DNS3;
        }

        /// <summary>
        /// Takes every field that differs from newSettings, including null and empty values, so
        /// afterwards Equals(newSettings) is true. Returns true if at least one field changed. No
        /// value is checked beyond inequality. Example: if only DNS2 differs and the new one is
        /// null, DNS2 becomes null and the result is true.
        /// </summary>
        internal bool CopyValidParameters(IPv4AdapterInterface newSettings)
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

            if(SubnetMask != newSettings.SubnetMask)
            {
                SubnetMask = newSettings.SubnetMask;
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
