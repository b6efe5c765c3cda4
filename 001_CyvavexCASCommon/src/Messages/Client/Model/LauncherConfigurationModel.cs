/*
 * What the console launcher needs to start: CMS launch and login settings, the CMS connection
 * state and the position's hardware.
 */
using System.Collections.Generic;
using Cyvavex.CAS.Common.Utilities.Definitions;

namespace Cyvavex.CAS.Common.Messages.Client.Model
{
    public class LauncherConfigurationModel
    {
        public bool ShowLocalDesigns { get; set; }
        public CMSLauncherSettings CMSLaunchSettings { get; set; } = new CMSLauncherSettings();
        public bool ConnectToCMSAtlas { get; set; }
        public bool ConnectedToCMSAtlas { get; set; }
        public string CSoftVersion { get; set; }
        public HardwareDeviceType HardwareDeviceType { get; set; }

        public override string ToString()
        {
            return "UseCMSDesign=" + CMSLaunchSettings?.Enabled + " Login=" + CMSLaunchSettings?.Login + " ShowLocalDesigns=" + ShowLocalDesigns;
        }

        public class CMSLauncherSettings
        {
            public bool Enabled { get; set; }
            public LoginOption Login { get; set; }
            public FailoverBehaviorSetting FailoverBehavior { get; set; }
            public string LastLaunchedDesign { get; set; }
            public AutoLoginSettings AutoLogin { get; set; } = new AutoLoginSettings();
            public RoleAndPINSettings RoleAndPIN { get; set; } = new RoleAndPINSettings();

            public class AutoLoginSettings
            {
                public string Username { get; set; }
                public string Password { get; set; }
            }

            public class RoleAndPINSettings
            {
                public List<string> RoleList { get; set; } = new List<string>();
                public string SelectedRole { get; set; }
                public List<string> UsersInRole { get; set; } = new List<string>();
            }
        }
    }
}
