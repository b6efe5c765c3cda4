/*
 * Returns a design read result: a status, the design name and its bytes, all as XML attributes.
 */
using System.Xml.Serialization;
using Cyvavex.CAS.Common.Utilities.Definitions;

namespace Cyvavex.CAS.Common.Messages.Tsm
{
    public class ReadDesignResponse : Common.MessageBase
    {
        [XmlAttribute(AttributeName = "ErrorCode")]
        public TsmTdaStatus ErrorCode;
        [XmlAttribute(AttributeName = "Name")]
        public string Name;
        [XmlAttribute(AttributeName = "Data")]
        public byte[] Data;

        /// <summary>
        /// Leaves Name and Data null, while the other constructor defaults Name to an empty string.
        /// </summary>
        public ReadDesignResponse()
        {
            // no-op
        }

        /// <summary>
        /// On failure a caller can pass only the status, which leaves Data null.
        /// </summary>
        public ReadDesignResponse(TsmTdaStatus errorCode, string designName = "", byte[] designData = null)
        {
            ErrorCode = errorCode;
            Name = designName;
            Data = designData;
        }
    }
}
