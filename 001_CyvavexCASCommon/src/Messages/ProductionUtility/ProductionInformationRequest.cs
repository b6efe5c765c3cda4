/*
 * Asks for production information, carrying credentials that the receiver compares through
 * ValidateCredentials.
 */
using System.Xml.Serialization;

namespace Cyvavex.CAS.Common.Messages.ProductionUtility
{
    public class ProductionInformationRequest : Common.MessageBase
    {
        [XmlAttribute(AttributeName = "Username")]
        public string Username;
        [XmlAttribute(AttributeName = "Password")]
        public string Password;

        public ProductionInformationRequest() : this(null, null)
        {
        }

        public ProductionInformationRequest(string username, string password)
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
