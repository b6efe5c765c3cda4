/*
 * Delivers capability response bytes with credentials. The receiver checks the credentials through
 * ValidateCredentials before it uses Data.
 */
using System.Xml.Serialization;

namespace Cyvavex.CAS.Common.Messages.Tsm
{
    public class ProcessCapabilityResponse : Common.MessageBase
    {
        [XmlAttribute(AttributeName = "Username")]
        public string Username;
        [XmlAttribute(AttributeName = "Password")]
        public string Password;
        /// <summary>
        /// Data is a property while the credentials are fields, and XmlSerializer writes all three
        /// as attributes.
        /// </summary>
        [XmlAttribute(AttributeName = "Data")]
        public byte[] Data { get; set; }

        /// <summary>
        /// Do not remove - default constructor required for xml serialization/deserialization
        /// </summary>
        public ProcessCapabilityResponse() : this(null, null, null)
        {
        }

        /// <summary>
        /// The byte array is stored by reference, not copied.
        /// </summary>
        public ProcessCapabilityResponse(string username, string password, byte[] data)
        {
            Username = username;
            Password = password;
            Data = data;
        }

        /// <summary>
        /// Each string is compared with ordinal ==, so "Admin" and "admin" are different.
        /// </summary>
        public bool ValidateCredentials(string username, string password)
        {
            return (Username == username && Password == password);
        }
    }
}
