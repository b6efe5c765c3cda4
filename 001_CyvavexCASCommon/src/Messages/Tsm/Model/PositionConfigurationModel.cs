/*
 * Gathers a position's full settings under a root element named CSoftClientSettings. Each section
 * (CMS, TSM, launch, directories, hardware, licensing) gets its own element name. Four identity
 * strings are written only while SerializeSerialNumbersAndChecksums is true, so a caller can clear
 * that flag to leave version, checksum and serial data out of the file. The copy constructor
 * rebuilds each section through that section's own copy constructor.
 */
using System.Xml.Serialization;
using Cyvavex.CAS.Common.Network;
using Cyvavex.CAS.Common.Utilities;

namespace Cyvavex.CAS.Common.Messages.Tsm.Model
{
    [XmlRoot(ElementName = "CSoftClientSettings")]
    public class PositionConfigurationModel
    {
        [XmlElement(ElementName = "CmsConnectionSettings")]
        public CMSConnectionConfigurationModel CMS { get; set; }

        [XmlElement(ElementName = "TsmConnectionSettings")]
        public TSMConfigurationModel TSM { get; set; }

        [XmlElement(ElementName = "LaunchSettings")]
        public LauncherConfigurationModel Launch { get; set; }

        [XmlElement(ElementName = "DefaultDirectorySettings")]
        public DirectoryConfigurationModel Directory { get; set; }

        [XmlElement(ElementName = "HardwareSettings")]
        public HardwareConfigurationModel Hardware { get; set; }

        [XmlElement(ElementName = "LicenseSettings")]
        public LicenseConfigurationModel Licensing { get; set; }

        /// <summary>
        /// Left out of the XML when SerializeSerialNumbersAndChecksums is false, like the next
        /// three strings.
        /// </summary>
        public string CSoftVersion { get; set; }

        public bool ShouldSerializeCSoftVersion()
        {
            return SerializeSerialNumbersAndChecksums;
        }

        public string CSoftChecksum { get; set; }

        public bool ShouldSerializeCSoftChecksum()
        {
            return SerializeSerialNumbersAndChecksums;
        }

        public string SerialNumber { get; set; }

        public bool ShouldSerializeSerialNumber()
        {
            return SerializeSerialNumbersAndChecksums;
        }

        public string CSoftServiceVersion { get; set; }

        public bool ShouldSerializeCSoftServiceVersion()
        {
            return SerializeSerialNumbersAndChecksums;
        }

        /// <summary>
        /// XmlIgnore keeps this flag out of the file. It is true by default, so the identity fields
        /// are written unless a caller turns it off.
        /// </summary>
        [XmlIgnore]
        public bool SerializeSerialNumbersAndChecksums { get; set; } = true;

        /// <summary>
        /// The sections stay null until they are set or deserialized.
        /// </summary>
        public PositionConfigurationModel()
        {
        }

        /// <summary>
        /// Each copied section in the source must be non-null, since its copy constructor reads the
        /// source's members. The copy's flag starts at true.
        /// </summary>
        public PositionConfigurationModel(PositionConfigurationModel model)
        {
            CMS = new CMSConnectionConfigurationModel(model.CMS);
            TSM = new TSMConfigurationModel(model.TSM);
            Launch = new LauncherConfigurationModel(model.Launch);
            Directory = new DirectoryConfigurationModel(model.Directory);
            Hardware = new HardwareConfigurationModel(model.Hardware);
            CSoftVersion = model.CSoftVersion;
            CSoftChecksum = model.CSoftChecksum;
            SerialNumber = model.SerialNumber;
            CSoftServiceVersion = model.CSoftServiceVersion;
        }
    }
}
