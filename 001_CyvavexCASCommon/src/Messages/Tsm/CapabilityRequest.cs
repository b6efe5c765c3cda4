/*
 * Carries the outcome of a capability exchange as a message with three XML attributes: a result
 * code, feedback text and a byte payload.
 */
using System.Xml.Serialization;

namespace Cyvavex.CAS.Common.Messages.Tsm
{
    public class CapabilityRequest : Common.MessageBase
    {
        public enum CapabilityRequestResult : short
        {
            Unknown = -1,
            Success = 0,
            FailureForSomeReason = 1
        }

        [XmlAttribute(AttributeName = "Error")]
        public CapabilityRequestResult Error;
        [XmlAttribute(AttributeName = "FeedbackText")]
        public string FeedbackText;
        /// <summary>
        /// XmlSerializer writes a byte array attribute as base64 text.
        /// </summary>
        [XmlAttribute(AttributeName = "Data")]
        public byte[] Data;
    }
}
