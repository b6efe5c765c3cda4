/*
 * Client login carrying the user name and authorization token as XML attributes; ToString shows
 * only the user name.
 */
using System.Xml.Serialization;
using Cyvavex.CAS.Common.Messages.Common;

namespace Cyvavex.CAS.Common.Messages.Client
{
	public class LoginMessage : MessageBase
	{
		[XmlAttribute(AttributeName = "Username")]
		public string Username;

		[XmlAttribute(AttributeName = "AuthorizationToken")]
		public string AuthorizationToken;

        public override string ToString()
        {
			return "LoginMessage {User=" + Username + "}";
        }

    }
}
