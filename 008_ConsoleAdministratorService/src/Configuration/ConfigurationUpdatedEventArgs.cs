/*
 * Event data that flags which kinds of restart a configuration update needs. SettingsChanged reads
 * true whenever network changes need a restart, even if it was set to false.
 */
using Cyvavex.CAS.Common.Messages.Tsm.Model;
using System;

namespace ConsoleAdministratorService.Configuration
{
    internal class ConfigurationUpdatedEventArgs : EventArgs
    {
        private bool _settingChanged = false;
        internal bool NetworkChangesRequireRestart { get; set; }
        internal bool TSMDetectionSocketChangesRequireRestart { get; set; }
        internal bool CSoftChangesRequireRestart { get; set; }
        internal bool AtlasSettingsRequireRestart { get; set; }
        internal bool LauncherChangesRequireLauncherRestart { get; set; }
        /// <summary>
        /// For example, with SettingsChanged set to false and NetworkChangesRequireRestart true,
        /// the getter returns true.
        /// </summary>
        internal bool SettingsChanged
        {
            get
            {
                return _settingChanged || NetworkChangesRequireRestart;
            }

            set
            {
                _settingChanged = value;
            }
        }
    }
}
