/*
 * Describes one listed design, with its name, file name, timestamp text and hash. It can be built
 * from an AtlasFileInfo, and XML and display attributes are set on its properties.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using Cyvavex.CAS.Common.Messages.Atlas;

namespace Cyvavex.CAS.Common.Messages.Common
{
    public class DesignResponseEntry
    {
        public DesignResponseEntry()
        {
        }

        /// <summary>
        /// The source must not be null. Its fields are copied, and the upload time becomes text.
        /// </summary>
        public DesignResponseEntry(AtlasFileInfo fileInfo)
        {
            DesignName = fileInfo.DesignName;
            FileName = fileInfo.FileName;
            // The text is whatever DateUploaded.ToString() produces, so readers get it as a string
            // rather than a date value.
            Timestamp = fileInfo.DateUploaded.ToString();
            FileHash = fileInfo.FileHash;
        }

        /// <summary>
        /// DisplayName sets the column or property label in bound UI controls. XmlAttribute sets
        /// the wire name.
        /// </summary>
        [DisplayName("Design Name")]
        [XmlAttribute(AttributeName = "DesignName")]
        public string DesignName { get; set; }

        [DisplayName("File Name")]
        [XmlAttribute(AttributeName = "FileName")]
        public string FileName { get; set; }

        [DisplayName("Time Stamp")]
        [XmlAttribute(AttributeName = "Timestamp")]
        public string Timestamp { get; set; }

        [DisplayName("File Hash")]
        [XmlAttribute(AttributeName = "FileHash")]
        public string FileHash { get; set; }
    }
}
