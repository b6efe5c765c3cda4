/*
 * Holds one network adapter's name, MAC, description and type together with its IPv4 and IPv6
 * settings objects, and merges incoming settings into those objects. The default constructor
 * creates empty IPv4 and IPv6 objects so that a merge has something to call into. The copy
 * constructor copies every field and clones the source's two settings objects.
 */
namespace Cyvavex.CAS.Common.Network
{
    public class AdapterInterface
    {
        private string _adapterName;
        private string _macAddress;
        private string _adapterDescription;
        private string _adapterType;

        private IPv4AdapterInterface _ipv4Interface;
        private IPv6AdapterInterface _ipv6Interface;

        public string AdapterName
        {
            get
            {
                return _adapterName;
            }

            set
            {
                _adapterName = value;
            }
        }

        public string MACAddress 
        {
            get
            {
                return _macAddress;
            }

            set
            {
                _macAddress = value;
            }
        }

        public string AdapterDescription 
        {
            get
            {
                return _adapterDescription;
            }

            set
            {
                _adapterDescription = value;
            }
        }

        public string AdapterType 
        {
            get
            {
                return _adapterType;
            }

            set
            {
                _adapterType = value;
            }
        }

        public IPv4AdapterInterface IPv4Interface
        {
            get
            {
                return _ipv4Interface;
            }

            set
            {
                _ipv4Interface = value;
            }
        }

        public IPv6AdapterInterface IPv6Interface
        {
            get
            {
                return _ipv6Interface;
            }

            set
            {
                _ipv6Interface = value;
            }
        }

        public AdapterInterface()
        {
            IPv4Interface = new IPv4AdapterInterface();
            IPv6Interface = new IPv6AdapterInterface();
        }

        /// <summary>
        /// The IP settings are cloned, so a merge into either object leaves the other as it was.
        /// </summary>
        public AdapterInterface(AdapterInterface info)
        {
            AdapterName = info.AdapterName;
            MACAddress = info.MACAddress;
            AdapterDescription = info.AdapterDescription;
            AdapterType = info.AdapterType;
            IPv4Interface = new IPv4AdapterInterface(info.IPv4Interface);
            IPv6Interface = new IPv6AdapterInterface(info.IPv6Interface);
        }

        /// <summary>
        /// Merges only the IP settings; name, MAC, description and type stay as they are. Both
        /// sub-merges always run, because |= does not short-circuit, and the result is true if
        /// either one changed anything. A null argument or a null IPv4 or IPv6 object on either
        /// side throws NullReferenceException.
        /// </summary>
        public bool CopyValidParameters(AdapterInterface newSettings)
        {
            var retVal = false;

            retVal |= IPv4Interface.CopyValidParameters(newSettings.IPv4Interface);
            retVal |= IPv6Interface.CopyValidParameters(newSettings.IPv6Interface);

            return retVal;
        }
    }
}
