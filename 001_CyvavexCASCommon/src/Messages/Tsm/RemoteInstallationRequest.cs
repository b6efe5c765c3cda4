/*
 * Announces a remote install package by file name, byte length, checksum and version. It also
 * carries the restart behaviour to apply afterwards and credentials to check through
 * ValidateCredentials. Every member is written as an XML attribute, so the package bytes travel
 * somewhere else.
 */
using System.Xml.Serialization;
using Cyvavex.CAS.Common.Utilities;
using Cyvavex.CAS.Common.Utilities.Definitions;

namespace Cyvavex.CAS.Common.Messages.Tsm
{
    public class RemoteInstallationRequest : Common.MessageBase
    {
        [XmlAttribute(AttributeName = "FileName")]
        public string FileName { get; set; }
        /// <summary>
        /// A 64-bit length, so packages larger than 2 GB fit.
        /// </summary>
        [XmlAttribute(AttributeName = "Length")]
        public long Length { get; set; }
        [XmlAttribute(AttributeName = "Checksum")]
        public string Checksum { get; set; }
        [XmlAttribute(AttributeName = "Username")]
        public string Username { get; set; }
        [XmlAttribute(AttributeName = "Password")]
        public string Password { get; set; }
        [XmlAttribute(AttributeName = "InstallVersion")]
        public string InstallVersion { get; set; }
        /// <summary>
        /// A public field rather than a property, which XmlSerializer still writes as an attribute.
        /// </summary>
        [XmlAttribute(AttributeName = "RestartBehavior")]
        public CsoftRestartBehavior RestartBehavior;

        /// <summary>
        /// Required for XML Serialization/De-Serialization.
        /// </summary>
        public RemoteInstallationRequest()
        {
        }

        /// <summary>
        /// Parameters are stored as given, with no checks on length or checksum.
        /// </summary>
        public RemoteInstallationRequest(string username, string password, string fileName, long fileLength,
            string checksum, string installVersion, CsoftRestartBehavior restartBehavior)
        {
            Username = username;
            Password = password;
            FileName = fileName;
            Length = fileLength;
            Checksum = checksum;
            InstallVersion = installVersion;
            RestartBehavior = restartBehavior;
        }

        /// <summary>
        /// Ordinal equality on both credentials.
        /// </summary>
        public bool ValidateCredentials(string username, string password)
        {
            return (Username == username && Password == password);
        }
    }
}
