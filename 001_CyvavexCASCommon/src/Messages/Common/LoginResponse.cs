/*
 * Carries the outcome of a login back to the client: a status code written as the Result XML
 * attribute, and a flag telling whether the user may edit position settings.
 */
namespace Cyvavex.CAS.Common.Messages.Common
{
    public class LoginResponse : MessageBase
    {
        public enum AtlasLoginStatus
        {
            Success,
            InvalidCredentials,
            LicenseClientCountExceeded,
            ConnectionFailure,
            Uninitialized
        }

        public bool CanEditPositionSettings { get; set; }

        /// <summary>
        /// Starts as Uninitialized, so a response built with the parameterless constructor does not
        /// claim Success.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute(AttributeName = "Result")]
        public AtlasLoginStatus Result { get; set; } = AtlasLoginStatus.Uninitialized;

        public LoginResponse()
		{
            
		}

        public LoginResponse(AtlasLoginStatus result)
        {
            Result = result;
        }

        public override string ToString()
        {
            return string.Format("LoginResponse {{Result={0}}}", Result);
        }
    }
}
