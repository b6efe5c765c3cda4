/*
 * Reports a device's identity and state: serial number, software and image versions, network
 * settings, device and hardware types, licensed product, and current design details. It also
 * carries the console state, disks, CMS connection and launcher information. Scalar values are
 * written as XML attributes, while NetworkSettings, the disk list and the two models become child
 * elements.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyvavex.CAS.Common.Messages.Client.Model;
using Cyvavex.CAS.Common.Messages.Common;
using Cyvavex.CAS.Common.Network;
using Cyvavex.CAS.Common.Utilities.Definitions;

namespace Cyvavex.CAS.Common.Messages.Client
{
    public class InformationResponse : MessageBase
    {
        [XmlAttribute(AttributeName = "TiProSerialNumber")]
        public string TiProSerialNumber { get; set; }

        [XmlAttribute(AttributeName = "CSoftVersion")]
        public string CSoftVersion { get; set; }

        [XmlAttribute(AttributeName = "CSoftServiceVersion")]
        public string CSoftServiceVersion { get; set; }

        [XmlAttribute(AttributeName = "ImageVersion")]
        public string ImageVersion { get; set; }

        public NetworkSettings NetworkSettings { get; set; }

        [XmlAttribute(AttributeName = "DeviceType")]
        public DeviceType DeviceType { get; set; }

        [XmlAttribute(AttributeName = "HardwareDeviceType")]
		public HardwareDeviceType HardwareDeviceType { get; set; }

        [XmlAttribute(AttributeName = "Licensed Product Name")]
		public string LicensedProductName { get; set; }

        /// <summary>
        /// Starts as N/A so the attribute is still sent when no design is filled in; XmlSerializer
        /// omits a null string attribute.
        /// </summary>
        [XmlAttribute(AttributeName = "DesignFile")]
        public string DesignFile { get; set; } = "N/A";

        [XmlAttribute(AttributeName = "DesignFileVersion")]
        public string DesignFileVersion { get; set; } = "N/A";

        [XmlAttribute(AttributeName = "DesignCreationDate")]
        public string DesignCreationDate { get; set; } = "N/A";

        [XmlAttribute(AttributeName = "Console Running")]
        public bool ConsoleConnected { get; set; }

        /// <summary>
        /// Written as a DiskInformationList element holding one DiskInformation element per item; a
        /// null list writes nothing.
        /// </summary>
        public List<DiskInformation> DiskInformationList { get; set; }

        public CMSConnectionConfigurationModel CMSConnection { get; set; }

        public LauncherInformationModel LaunchInformation { get; set; }
    }
}
