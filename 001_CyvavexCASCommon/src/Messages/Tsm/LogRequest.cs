/*
 * Asks for one kind of log, chosen by LogType, with credentials the receiver checks through
 * ValidateCredentials before it sends anything back.
 */
using System.Xml.Serialization;

namespace Cyvavex.CAS.Common.Messages.Tsm
{
    public class LogRequest : Common.MessageBase
    {
        /// <summary>
        /// Backed by short, so the XML attribute holds the member name, such as "CASGUI".
        /// </summary>
        public enum LogType : short
        {
            Unknown = -1,
            CAS = 0,
            CASGUI = 1,
            CSoft = 2,
            ConsoleLauncher = 3,
            ConsoleConfigurationTool = 4
        }

        [XmlAttribute(AttributeName = "Username")]
        public string Username;
        [XmlAttribute(AttributeName = "Password")]
        public string Password;
        [XmlAttribute(AttributeName = "LogType")]
        public LogType Type;

        /// <summary>
        /// Type keeps the default value 0 here, which is CAS rather than Unknown.
        /// </summary>
        public LogRequest()
        {
        }

        public LogRequest(LogType type, string username, string password)
        {
            Username = username;
            Password = password;
            Type = type;
        }

        /// <summary>
        /// Ordinal comparison of both fields, and null matches only null.
        /// </summary>
        public bool ValidateCredentials(string username, string password)
        {
            return (Username == username && Password == password);
        }
    }
}
