/*
 * Sent by the Atlas server when the design list of a user has changed.
 */
using System.Xml.Serialization;
using Cyvavex.CAS.Common.Messages.Common;

namespace Cyvavex.CAS.Common.Messages.Atlas
{
    public class DesignListChangedNotification : MessageBase
    {
        [XmlAttribute(AttributeName = "Username")]
        public string Username { get; set; }

        public override string ToString()
        {
            return "DesignListChangedNotification {User=" + Username + "}";
        }
    }
}
