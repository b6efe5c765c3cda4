/*
 * Holds the CMS connection settings: whether to connect, the IP address and a port.
 */
namespace Cyvavex.CAS.Common.Messages.Tsm.Model
{
    public class CMSConnectionConfigurationModel
    {
        public CMSConnectionConfigurationModel()
        {
            // no-op
        }

        /// <summary>
        /// Copies all three values. The source must not be null.
        /// </summary>
        public CMSConnectionConfigurationModel(CMSConnectionConfigurationModel cms)
        {
            ConnectToCMS = cms.ConnectToCMS;
            ConnectionIP = cms.ConnectionIP;
            AtlasPort = cms.AtlasPort;
        }

        public bool ConnectToCMS { get; set; }
        public string ConnectionIP { get; set; }
        public int AtlasPort { get; set; }
    }
}
