/*
 * Asks the Atlas server for the ports of the named position, sent right after connecting.
 */
using System.Xml.Serialization;
using Cyvavex.CAS.Common.Messages.Common;

namespace Cyvavex.CAS.Common.Messages.Atlas
{
    public class PositionDataRequest : MessageBase
    {
        public enum AtlasClientType
        {
            BI
        }

        [XmlAttribute(AttributeName = "PositionName")]
        public string PositionName { get; set; }

        [XmlAttribute(AttributeName = "Client")]
        public AtlasClientType Client { get; set; }
    }
}
