/*
 * A capability-generation request that carries credentials and a list of activation IDs, all
 * written as attributes of one XML message.
 */
using System.Xml.Serialization;

namespace Cyvavex.CAS.Common.Messages.Tsm
{
    public class GenerateCapabilityRequest : Common.MessageBase
    {
        [XmlAttribute(AttributeName = "Username")]
        public string Username;
        [XmlAttribute(AttributeName = "Password")]
        public string Password;
        /// <summary>
        /// The array is written as a single attribute holding a whitespace-separated list of
        /// values.
        /// </summary>
        [XmlAttribute(AttributeName = "ActivationID")]
        public string[] ActivationIDs;

        public GenerateCapabilityRequest() : this(null, null, null)
        {
        }

        public GenerateCapabilityRequest(string username, string password, string[] activationIDs)
        {
            this.Username = username;
            this.Password = password;
            this.ActivationIDs = activationIDs;
        }

        /// <summary>
        /// Ordinal, case-sensitive match of both fields, so a message sent with null credentials
        /// passes only when the check is made against null values.
        /// </summary>
        public bool ValidateCredentials(string username, string password)
        {
            return (Username == username && Password == password);
        }
    }
}
