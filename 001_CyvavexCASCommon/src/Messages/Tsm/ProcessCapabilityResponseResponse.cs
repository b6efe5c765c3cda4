/*
 * Reports whether processing a capability response succeeded, with a result code and an optional
 * error text.
 */
using System.Xml.Serialization;

namespace Cyvavex.CAS.Common.Messages.Tsm
{
    public class ProcessCapabilityResponseResponse : Common.MessageBase
    {
        public enum CapabilityResponseResult : short
        {
            Unknown = -1,
            Success = 0,
            FailureForSomeReason = 1
        }

        /// <summary>
        /// The member is called Error, but the XML attribute name is "Result".
        /// </summary>
        [XmlAttribute(AttributeName = "Result")]
        public CapabilityResponseResult Error;
        [XmlAttribute(AttributeName = "ErrorText")]
        public string ErrorText;
    }
}
