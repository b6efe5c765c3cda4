/*
 * The Atlas server's answer to a PositionDataRequest.
 */
using System.Xml.Serialization;
using Cyvavex.CAS.Common.Messages.Common;

namespace Cyvavex.CAS.Common.Messages.Atlas
{
    public class PositionDataResponse : MessageBase
    {
        [XmlAttribute(AttributeName = "AliasPort")]
        public int AliasPort { get; set; }

        [XmlAttribute(AttributeName = "CryptoSyncPort")]
        public int CryptoSyncPort { get; set; }
    }
}
