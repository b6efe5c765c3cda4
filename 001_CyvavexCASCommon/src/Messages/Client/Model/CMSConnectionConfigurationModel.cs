/*
 * Settings for a CMS connection: an on/off flag, the address and the Atlas port.
 */
namespace Cyvavex.CAS.Common.Messages.Client.Model
{
    public class CMSConnectionConfigurationModel
	{
		public bool ConnectToCMS { get; set; }
		public string Address { get; set; }
		public int AtlasPort { get; set; }
	}
}
