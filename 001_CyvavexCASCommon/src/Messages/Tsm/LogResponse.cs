/*
 * Returns fetched log contents as one byte array, carried base64-encoded in the Data attribute.
 */
using System.Xml.Serialization;

namespace Cyvavex.CAS.Common.Messages.Tsm
{
    public class LogResponse : Common.MessageBase
    {
        #region Properties

        [XmlAttribute(AttributeName = "Data")]
        public byte[] Data { get; set; }

        #endregion
    }
}
