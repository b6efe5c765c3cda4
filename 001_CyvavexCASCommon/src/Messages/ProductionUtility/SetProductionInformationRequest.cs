/*
 * Asks to set a serial number and carries credentials. The receiver compares them through
 * ValidateCredentials before it applies the number.
 */
using System.Xml.Serialization;

namespace Cyvavex.CAS.Common.Messages.ProductionUtility
{
    public class SetProductionInformationRequest : Common.MessageBase
    {
        [XmlAttribute(AttributeName = "Username")]
        public string Username;
        [XmlAttribute(AttributeName = "Password")]
        public string Password;
        [XmlAttribute(AttributeName = "SerialNumber")]
        public string SerialNumber;

        public SetProductionInformationRequest() : this(null, null, null)
        {
        }

        /// <summary>
        /// The serial number is stored as given, without any format check.
        /// </summary>
        public SetProductionInformationRequest(string username, string password, string serialNumber)
        {
            Username = username;
            Password = password;
            SerialNumber = serialNumber;
        }

        /// <summary>
        /// Ordinal comparison, so case and null must match exactly.
        /// </summary>
        public bool ValidateCredentials(string username, string password)
        {
            return (Username == username && Password == password);
        }
    }
}
