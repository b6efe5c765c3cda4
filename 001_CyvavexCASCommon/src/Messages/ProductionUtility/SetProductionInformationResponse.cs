/*
 * Returns the error text, if any, after setting production information.
 */
using System.Xml.Serialization;

namespace Cyvavex.CAS.Common.Messages.ProductionUtility
{
    public class SetProductionInformationResponse : Common.MessageBase
    {
        [XmlAttribute(AttributeName = "ErrorText")]
        public string ErrorText;
    }
}
