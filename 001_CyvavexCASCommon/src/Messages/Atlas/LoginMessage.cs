/*
 * Login sent on to the Atlas server, naming how the authorization token is to be checked.
 */
using System.Xml.Serialization;
using Cyvavex.CAS.Common.Messages.Common;

namespace Cyvavex.CAS.Common.Messages.Atlas
{
    public class LoginMessage : MessageBase
    {
        public enum AuthorizationMethod
        {
            Password,
            PIN
        }

        [XmlAttribute(AttributeName = "Username")]
        public string Username { get; set; }

        [XmlAttribute(AttributeName = "AuthorizationToken")]
        public string AuthorizationToken { get; set; }

        [XmlAttribute(AttributeName = "AuthorizationTokenType")]
        public AuthorizationMethod AuthorizationTokenType { get; set; }

        public override string ToString()
        {
            return "LoginMessage {User=" + Username + ", Type=" + AuthorizationTokenType + "}";
        }
    }
}
