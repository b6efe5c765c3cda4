/*
 * Groups the network settings with a flag for the key combination that opens the service GUI,
 * which defaults to enabled. The constructor creates NetworkSettings, so it is non-null after
 * construction. Updates come from another instance or from the TSM or Client hardware model, and
 * the model overloads report whether something changed.
 */
using Cyvavex.CAS.Common.Messages.Client.Model;
using Cyvavex.CAS.Common.Messages.Tsm.Model;

namespace ConsoleAdministratorService.Configuration
{
    public class HardwareSettings
    {
        #region properteries 

        public NetworkSettings      NetworkSettings { get; set; }

        public bool                 LaunchConsoleAdministratorServiceGUIKeyComboEnabled { get; set; } = true;

        #endregion properteries 

        #region constructors

        public HardwareSettings()
        {
            NetworkSettings = new NetworkSettings();
        }


        #endregion constructors

        /// <summary>
        /// Copies the flag as it is and hands the network values to NetworkSettings; a null
        /// settings changes nothing.
        /// </summary>
        internal void CopyValidParameters(HardwareSettings settings)
        {
            if (settings != null)
            {
                NetworkSettings.CopyValidParameters(settings.NetworkSettings);
                LaunchConsoleAdministratorServiceGUIKeyComboEnabled = settings.LaunchConsoleAdministratorServiceGUIKeyComboEnabled;
            }
        }

        /// <summary>
        /// A missing network section is skipped and does not count as a change. The bool flag has
        /// no "not sent" state, so it is copied whenever it differs.
        /// </summary>
        internal bool CopyValidParameters(Cyvavex.CAS.Common.Messages.Tsm.Model.HardwareConfigurationModel settings)
        {
            bool changed = false;
            if (settings != null)
            {
                if (settings.NetworkSettings != null)
                {
                    changed |= NetworkSettings.CopyValidParameters(settings.NetworkSettings);
                }

                if(LaunchConsoleAdministratorServiceGUIKeyComboEnabled != settings.LaunchConsoleAdministratorServiceGUIKeyComboEnabled)
                {
                    LaunchConsoleAdministratorServiceGUIKeyComboEnabled = settings.LaunchConsoleAdministratorServiceGUIKeyComboEnabled;
                    changed = true;
                }
            }

            return changed;
        }

        /// <summary>
        /// Only the network section is read from the Client model, and the key-combination flag is
        /// left as it is. hcm must not be null.
        /// </summary>
        internal bool CopyValidParameters(Cyvavex.CAS.Common.Messages.Client.Model.HardwareConfigurationModel hcm)
        {
            bool changed = false;
            if (hcm.Network != null)
            {
                changed |= NetworkSettings.CopyValidParameters(hcm.Network);
            }
            return changed;
        }
    }
}
