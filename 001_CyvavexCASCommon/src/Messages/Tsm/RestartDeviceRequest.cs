/*
 * Asks for a device restart, carrying only credentials that the receiver checks through
 * ValidateCredentials.
 */
using System.Xml.Serialization;

namespace Cyvavex.CAS.Common.Messages.Tsm
{
    public class RestartDeviceRequest : Common.MessageBase
    {
        [XmlAttribute(AttributeName = "Username")]
        public string Username;
        [XmlAttribute(AttributeName = "Password")]
        public string Password;

        public RestartDeviceRequest() : this(null, null)
        {
        }

        public RestartDeviceRequest(string username, string password)
        {
            Username = username;
            Password = password;
        }

        /// <summary>
        /// Ordinal, case-sensitive match, with null equal to null.
        /// </summary>
        public bool ValidateCredentials(string username, string password)
        {
            return (Username == username && Password == password);
        }
    }
}
