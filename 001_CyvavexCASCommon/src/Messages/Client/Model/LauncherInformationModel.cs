/*
 * Summary of the launcher settings reported in an InformationResponse.
 */
using Cyvavex.CAS.Common.Utilities.Definitions;

namespace Cyvavex.CAS.Common.Messages.Client.Model
{
    public class LauncherInformationModel
    {
        public bool UseCMSDesignManagement { get; set; }
        public LoginOption LoginMechanism { get; set; }
        public string AutoLoginUsername { get; set; }
        public bool ShowLocalDesigns { get; set; }
        public FailoverBehaviorSetting FailoverBehavior { get; set; }
    }
}
