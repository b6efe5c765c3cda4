/*
 * Announces a design upload by file name, length and checksum. It also carries whether the design
 * becomes the default, what restart to apply and credentials to check through ValidateCredentials.
 * All of these are XML attributes, so the file bytes travel separately.
 */
using System.Xml.Serialization;
using Cyvavex.CAS.Common.Utilities.Definitions;

namespace Cyvavex.CAS.Common.Messages.Tsm
{
    public class WriteDesignRequest : Common.MessageBase
    {
        [XmlAttribute(AttributeName = "FileName")]
        public string FileName;
        [XmlAttribute(AttributeName = "Length")]
        public long Length;
        [XmlAttribute(AttributeName = "Checksum")]
        public string Checksum;
        [XmlAttribute(AttributeName = "Username")]
        public string Username;
        [XmlAttribute(AttributeName = "Password")]
        public string Password;
        /// <summary>
        /// A default of false means the upload does not replace the default design unless this is
        /// set.
        /// </summary>
        [XmlAttribute(AttributeName = "SetAsDefault")]
        public bool SetAsDefault;
        [XmlAttribute(AttributeName = "RestartBehavior")]
        public CsoftRestartBehavior RestartBehavior;

        public WriteDesignRequest()
        {
        }

        /// <summary>
        /// Stores each argument unchanged, with no check that the length or checksum agree.
        /// </summary>
        public WriteDesignRequest(string username, string password, string fileName, long fileLength, string checksum,
            bool setAsDefault, CsoftRestartBehavior restartBehavior)
        {
            Username = username;
            Password = password;
            FileName = fileName;
            Checksum = checksum;
            Length = fileLength;
            SetAsDefault = setAsDefault;
            RestartBehavior = restartBehavior;
        }

        /// <summary>
        /// Compares both strings with ordinal ==.
        /// </summary>
        public bool ValidateCredentials(string username, string password)
        {
            return (Username == username && Password == password);
        }
    }
}
