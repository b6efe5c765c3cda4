/*
 * A position's settings as the configuration clients read and change them.
 */
namespace Cyvavex.CAS.Common.Messages.Client.Model
{
    public class PositionConfigurationModel
    {
        public CMSConnectionConfigurationModel CMS { get; set; }
        public TSMConfigurationModel TSM { get; set; }
        public LauncherConfigurationModel Launch { get; set; }
        public DirectoryConfigurationModel Directory { get; set; }
        public HardwareConfigurationModel Hardware { get; set; }
    }
}
