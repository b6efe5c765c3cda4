/*
 * Returns the status of a design write as a single ErrorCode attribute.
 */
using System.Xml.Serialization;
using Cyvavex.CAS.Common.Utilities.Definitions;

namespace Cyvavex.CAS.Common.Messages.Tsm
{
    public class WriteDesignResponse : Common.MessageBase
    {
        [XmlAttribute(AttributeName = "ErrorCode")]
        public TsmTdaStatus ErrorCode;

        /// <summary>
        /// ErrorCode is left at its enum's zero value.
        /// </summary>
        public WriteDesignResponse()
        {
            // no-op
        }

        public WriteDesignResponse(TsmTdaStatus error)
        {
            ErrorCode = error;
        }
    }
}
