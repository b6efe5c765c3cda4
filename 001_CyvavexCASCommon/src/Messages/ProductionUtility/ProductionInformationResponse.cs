/*
 * Returns production information, a serial number or error text, as XML attributes.
 */
using System.Xml.Serialization;

namespace Cyvavex.CAS.Common.Messages.ProductionUtility
{
    public class ProductionInformationResponse : Common.MessageBase
    {
        [XmlAttribute(AttributeName = "ErrorText")]
        public string ErrorText;

        [XmlAttribute(AttributeName = "SerialNumber")]
        public string SerialNumber;
    }
}
