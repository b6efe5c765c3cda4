/*
 * Gathers the five settings groups the service keeps for the C-Soft client: CMS connection, TSM
 * connection, launch, default directory and hardware. Each group is created at construction. The
 * CopyValidParameters overloads merge incoming data from another settings object, or from the TSM
 * or Client position configuration model. The model overloads first ask each group whether the
 * incoming values would need a restart, and only then copy them. They return a
 * ConfigurationUpdatedEventArgs that collects the restart flags and SettingsChanged. That order
 * matters: copying first would make every restart check compare the new values with themselves and
 * report nothing.
 */
using System.IO;
using System.Security.Cryptography;
using System.Xml.Serialization;
using Cyvavex.CAS.Common.Messages.Client.Model;
using Cyvavex.CAS.Common.Messages.Tsm.Model;
using Cyvavex.CAS.Common.Network;
using Cyvavex.CAS.Common.Utilities;
using Cyvavex.CAS.Common.Utilities.Definitions;

namespace ConsoleAdministratorService.Configuration
{
    public class CSoftClientSettings
    {
        #region private variables

        /// <summary>
        /// Each group starts as a new instance, so the getters return non-null objects unless a
        /// setter assigns null.
        /// </summary>
        private CmsConnectionSettings                   _cmsSettings            = new CmsConnectionSettings();
        private TsmConnectionSettings                   tsmSettings             = new TsmConnectionSettings();
        private LaunchSettings                          launchSettings          = new LaunchSettings();
        private DefaultDirectorySettings                directorySettings       = new DefaultDirectorySettings();
        private HardwareSettings                        hardwareSettings        = new HardwareSettings();

        #endregion private variables

        #region public variables

        public CmsConnectionSettings CmsConnectionSettings
        {
            get { return _cmsSettings; }
            set { _cmsSettings = value; }
        }

        public DefaultDirectorySettings DefaultDirectorySettings
        {
            get { return directorySettings; }
            set { directorySettings = value; }
        }

        public LaunchSettings LaunchSettings
        {
            get { return launchSettings; }
            set { launchSettings = value; }
        }

        public TsmConnectionSettings TsmConnectionSettings
        {
            get { return tsmSettings; }
            set { tsmSettings = value; }
        }

        public HardwareSettings HardwareSettings
        {
            get { return hardwareSettings; }
            set { hardwareSettings = value; }
        }

        #endregion public variables

        #region constructors / file operations
        public CSoftClientSettings()
        {
        }
        #endregion constructors / file operations

        /// <summary>
        /// Delegates to each group's own copy method, and a null settings leaves everything
        /// unchanged. overrideDefaultFile goes only to LaunchSettings, which replaces its default
        /// file only when the flag is true.
        /// </summary>
        public void CopyValidParameters(CSoftClientSettings settings, bool overrideDefaultFile = false)
        {
            if (settings != null)
            {
                CmsConnectionSettings.CopyValidParameters(settings.CmsConnectionSettings);
                DefaultDirectorySettings.CopyValidParameters(settings.DefaultDirectorySettings);
                LaunchSettings.CopyValidParameters(settings.LaunchSettings, overrideDefaultFile);
                TsmConnectionSettings.CopyValidParameters(settings.TsmConnectionSettings);
                HardwareSettings.CopyValidParameters(settings.HardwareSettings);
            }
        }

        /// <summary>
        /// Every flag is only ever OR-ed, so once set to true it stays true within this call. A
        /// null config returns the new args without touching any flag.
        /// </summary>
        internal ConfigurationUpdatedEventArgs CopyValidParameters(Cyvavex.CAS.Common.Messages.Tsm.Model.PositionConfigurationModel config)
        {
            ConfigurationUpdatedEventArgs args = new ConfigurationUpdatedEventArgs();
            if (config != null)
            {
                // A changed, non-empty primary adapter name marks a network restart.
                args.NetworkChangesRequireRestart |= HardwareSettings.NetworkSettings.RequiresRestart(config.Hardware.NetworkSettings);

                args.CSoftChangesRequireRestart |= DefaultDirectorySettings.RequiresRestart(config.Directory);

                // A network restart also forces a TSM detection socket restart, because this flag
                // is seeded from NetworkChangesRequireRestart before the TSM ping check is OR-ed
                // in.
                args.TSMDetectionSocketChangesRequireRestart |= args.NetworkChangesRequireRestart;
                args.TSMDetectionSocketChangesRequireRestart |= TsmConnectionSettings.RequiresRestart(config.TSM);

                args.AtlasSettingsRequireRestart |= CmsConnectionSettings.RequiresRestart(config.CMS);

                // The launcher must restart when the incoming launch model has CMS launching
                // enabled and the CMS settings change, or when LaunchSettings reports a
                // launcher-level difference. This reads AtlasSettingsRequireRestart, so it must
                // stay after the CMS check.
                args.LauncherChangesRequireLauncherRestart |= config.Launch.CMSLaunchSettings.Enabled && args.AtlasSettingsRequireRestart;
                args.LauncherChangesRequireLauncherRestart |= LaunchSettings.RequiresConsoleLauncherRestart(config.Launch);

                // Each group reports whether it replaced anything, and SettingsChanged becomes
                // true if any one did. Every copy still runs, because a compound |= on bool
                // evaluates its right side each time.
                args.SettingsChanged |= HardwareSettings.CopyValidParameters(config.Hardware);
                args.SettingsChanged |= DefaultDirectorySettings.CopyValidParameters(config.Directory);
                args.SettingsChanged |= TsmConnectionSettings.CopyValidParameters(config.TSM);
                args.SettingsChanged |= CmsConnectionSettings.CopyValidParameters(config.CMS);
                args.SettingsChanged |= LaunchSettings.CopyValidParameters(config.Launch);
            }

            return args;
        }

        /// <summary>
        /// Same shape as the TSM overload, but the network restart flag comes from a direct
        /// comparison of adapter names. Here it is not folded into the TSM detection socket flag.
        /// </summary>
        internal ConfigurationUpdatedEventArgs CopyValidParameters(Cyvavex.CAS.Common.Messages.Client.Model.PositionConfigurationModel pcm)
        {
            ConfigurationUpdatedEventArgs args = new ConfigurationUpdatedEventArgs();
            if (pcm != null)
            {
                args.NetworkChangesRequireRestart |= HardwareSettings.NetworkSettings.PrimaryAdapterName != pcm.Hardware.Network.PrimaryAdapterName;

                args.CSoftChangesRequireRestart |= DefaultDirectorySettings.RequiresRestart(pcm.Directory);

                //If the Address(In Address or Ping Multi OR port changes, we need to restart the TSM detection Socket      //
                args.TSMDetectionSocketChangesRequireRestart |= TsmConnectionSettings.RequiresRestart(pcm.TSM);

                args.AtlasSettingsRequireRestart |= CmsConnectionSettings.RequiresRestart(pcm.CMS);

                // Depends on the CMS flag computed just above, so the order of these two
                // statements must be kept.
                args.LauncherChangesRequireLauncherRestart |= pcm.Launch.CMSLaunchSettings.Enabled && args.AtlasSettingsRequireRestart;
                args.LauncherChangesRequireLauncherRestart |= LaunchSettings.RequiresConsoleLauncherRestart(pcm.Launch);

                args.SettingsChanged |= HardwareSettings.CopyValidParameters(pcm.Hardware);
                args.SettingsChanged |= DefaultDirectorySettings.CopyValidParameters(pcm.Directory);
                args.SettingsChanged |= TsmConnectionSettings.CopyValidParameters(pcm.TSM);
                args.SettingsChanged |= CmsConnectionSettings.CopyValidParameters(pcm.CMS);
                args.SettingsChanged |= LaunchSettings.CopyValidParameters(pcm.Launch);
            }

            return args;
        }
    }
}
