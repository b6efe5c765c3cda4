/*
 * Returns the outcome of a remote install as one enum code carried in the InstallationErrorCode
 * attribute.
 */
using System.Xml.Serialization;

namespace Cyvavex.CAS.Common.Messages.Tsm
{
    public class RemoteInstallationResponse : Common.MessageBase
    {
        /// <summary>
        /// The members are numbered implicitly from Ok = 0 to
        /// InstalledVersionIsHigherThanIncomingVersion = 7, and the XML carries their names.
        /// </summary>
        public enum InstallationErrorCode
        {
            Ok,
            AuthError,
            FileExists,
            WrongDevice,
            InsufficientPrivileges,
            LicenseDoesNotSupportOperation,
            Other,
            InstalledVersionIsHigherThanIncomingVersion,
            VersionCheckNotSupported,
        }

        /// <summary>
        /// Required for serialization/de-serialization
        /// </summary>
        public RemoteInstallationResponse()
        {
            // no-op
        }

        public RemoteInstallationResponse(InstallationErrorCode error)
        {
            Error = error;
        }

        [XmlAttribute(AttributeName = "InstallationErrorCode")]
        public InstallationErrorCode Error { get; set; }
    }
}
