/*
 * Builds the identify command, which holds only a username and password, and lets the receiver
 * compare those against its own credentials.
 */
using System.Xml.Serialization;

namespace Cyvavex.CAS.Common.Messages.Tsm
{
    /// <summary>
    /// Tsm-Cas identify command.  Tells the TSM "Identify yourself"
    /// </summary>
    public class IdentifyRequest : Common.MessageBase
    {
        [XmlAttribute(AttributeName = "Username")]
        public string Username;
        [XmlAttribute(AttributeName = "Password")]
        public string Password;

        /// <summary>
        /// Do not remove - default constructor required for xml serialization/deserialization
        /// </summary>
        public IdentifyRequest() : this(null, null)
        {
        }

        /// <summary>
        /// Both values are stored as given; null is allowed and later matches only a null value in
        /// ValidateCredentials.
        /// </summary>
        public IdentifyRequest(string username, string password)
        {
            Username = username;
            Password = password;
        }

        /// <summary>
        /// Both strings must match exactly, since == on strings is ordinal and case-sensitive.
        /// </summary>
        public bool ValidateCredentials(string username, string password)
        {
            return (Username == username && Password == password);
        }
    }
}
