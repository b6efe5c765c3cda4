/*
 * TSM connection settings: the ping multicast group, ports, TTL and credentials.
 */
namespace Cyvavex.CAS.Common.Messages.Client.Model
{
    public class TSMConfigurationModel
    {
        public string PingMulticast { get; set; }
        public int PingPort { get; set; }
        public int PingResponseTTL { get; set; }
        public int ConfigurationPort { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
