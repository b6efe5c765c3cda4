/*
 * Holds the TSM connection settings: a ping multicast address, ports, a TTL and credentials, each
 * with a default. A password is left out of the XML while it is null or empty.
 */
namespace Cyvavex.CAS.Common.Messages.Tsm.Model
{
    public class TSMConfigurationModel
    {
        public string PingMcastIP { get; set; } = "233.15.18.22";
        public int PingPort { get; set; } = 7635;
        public int PingResponseTTL { get; set; } = 6;
        public int ConfigurationPort { get; set; } = 4245;

        public string Username { get; set; } = "admin";
        public string Password { get; set; } = "";

        public TSMConfigurationModel()
        {
        }

        /// <summary>
        /// Copies every setting. The source must not be null.
        /// </summary>
        public TSMConfigurationModel(TSMConfigurationModel model)
        {
            PingMcastIP = model.PingMcastIP;
            PingPort = model.PingPort;
            PingResponseTTL = model.PingResponseTTL;
            ConfigurationPort = model.ConfigurationPort;
            Username = model.Username;
            Password = model.Password;
        }

        /// <summary>
        /// An empty password writes no element, so reading the file back keeps the default "".
        /// </summary>
        public bool ShouldSerializePassword()
        {
            return !string.IsNullOrEmpty(Password);
        }
    }
}
