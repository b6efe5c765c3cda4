/*
 * Lists the available designs, building one DesignResponseEntry per AtlasFileInfo. Each entry is
 * written as a repeated Design element.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Cyvavex.CAS.Common.Messages.Atlas;

namespace Cyvavex.CAS.Common.Messages.Common
{
    public class DesignListMessage : MessageBase
    {
        /// <summary>
        /// Starts with an empty list, so ToString and Count work on a fresh message.
        /// </summary>
        public DesignListMessage()
        {
            Designs = new List<DesignResponseEntry>();
        }

        /// <summary>
        /// The list must not be null, and its order is kept.
        /// </summary>
        public DesignListMessage(List<AtlasFileInfo> fileInfoList)
        {
            Designs = fileInfoList.Select((fileInfo) => new DesignResponseEntry(fileInfo)).ToList();
        }

        /// <summary>
        /// With XmlElement, the entries are written as sibling &lt;Design&gt; elements without a
        /// wrapper element.
        /// </summary>
        [XmlElement(ElementName = "Design")]
        public List<DesignResponseEntry> Designs { get; set; }

        public override string ToString()
        {
            return "DesignListMessage {DesignCount=" + Designs.Count + "}";
        }
    }
}
