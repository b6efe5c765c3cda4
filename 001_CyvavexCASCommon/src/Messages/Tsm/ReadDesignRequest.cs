/*
 * Requests one design file by name, sending credentials that the receiver compares through
 * ValidateCredentials.
 */
using System.Xml.Serialization;

namespace Cyvavex.CAS.Common.Messages.Tsm
{
    public class ReadDesignRequest : Common.MessageBase
    {
        [XmlAttribute(AttributeName = "FileName")]
        public string FileName;
        [XmlAttribute(AttributeName = "Username")]
        public string Username;
        [XmlAttribute(AttributeName = "Password")]
        public string Password;

        public ReadDesignRequest() : this(null, null, null)
        {
        }

        /// <summary>
        /// The parameter order is username, password, fileName, which differs from the field order.
        /// </summary>
        public ReadDesignRequest(string username, string password, string fileName)
        {
            Username = username;
            Password = password;
            FileName = fileName;
        }

        /// <summary>
        /// Exact ordinal match on both strings, and null matches null.
        /// </summary>
        public bool ValidateCredentials(string username, string password)
        {
            return (Username == username && Password == password);
        }
    }
}
