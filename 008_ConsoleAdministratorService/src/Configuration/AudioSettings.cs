/*
 * Holds the current audio settings of a gooseneck microphone and a handset, all as nullable
 * values. ReadAudioSettings loads them from an AudioInterface without raising anything.
 * ApplyAudioSettingChanges merges a HardwareConfigurationModel into them. A value is replaced only
 * when the new one is non-null and differs from the current one, and each replacement then invokes
 * the matching delegate on Handset or Gooseneck with the new value.
 */
using System;
using TIProInterface;
using Cyvavex.CAS.Common.Messages.Tsm;
using Cyvavex.CAS.Common;
using Cyvavex.CAS.Common.Messages.Tsm.Model;

namespace ConsoleAdministratorService.Configuration
{
    public class AudioSettings
    {
        /// <summary>
        /// Plain copy used to set the baseline, so no change delegates run here. The gooseneck
        /// level is stored in MicrophoneLevel, the property without a prefix.
        /// </summary>
        internal void ReadAudioSettings(AudioInterface audioSettings)
        {
            MicrophoneLevel = audioSettings.GooseneckMicrophoneLevel;
            GooseneckOptimalDistance = audioSettings.GooseneckMicrophoneDistance;
            GooseneckEnvironment = audioSettings.GooseneckMicrophoneEnvironment;
            GooseneckCompression = audioSettings.GooseneckMicrophoneCompression;
            HandsetSpeakerLevel = audioSettings.HandsetSpeakerLevel;
            HandsetMicrophoneLevel = audioSettings.HandsetMicrophoneLevel;
            HandsetOptimalDistance = audioSettings.HandsetMicrophoneDistance;
            HandsetEnvironment = audioSettings.HandsetMicrophoneEnvironment;
            HandsetCompression = audioSettings.HandsetMicrophoneCompression;
        }

        /// <summary>
        /// A null model leaves every value as it is. In each field, null means "no change". For
        /// example, if MicrophoneLevel is 5 and the new value is 7, 7 is stored and
        /// Gooseneck.MicrophoneLevelChanged gets 7. A new value of 5 or null does nothing.
        /// </summary>
        internal void ApplyAudioSettingChanges(HardwareConfigurationModel newSettings)
        {
            if (newSettings == null)
            {
                return;
            }

            // The comparison is on int?, so a current null against a new non-null value counts as
            // a change. The cast below cannot fail because the value was just checked non-null.
            if (newSettings.MicrophoneLevel != null && newSettings.MicrophoneLevel != MicrophoneLevel)
            {
                MicrophoneLevel = newSettings.MicrophoneLevel;
                // The delegate is invoked directly, so a handler must be attached before any
                // change to this setting arrives. The same holds for every delegate below.
                Gooseneck.MicrophoneLevelChanged.Invoke(this, (int)MicrophoneLevel);
            }

            if (newSettings.GooseneckOptimalDistance != null && newSettings.GooseneckOptimalDistance != GooseneckOptimalDistance)
            {
                GooseneckOptimalDistance = newSettings.GooseneckOptimalDistance;
                Gooseneck.MicrophoneDistanceChanged.Invoke(this, (int)GooseneckOptimalDistance);
            }

            if (newSettings.GooseneckEnvironment != null && newSettings.GooseneckEnvironment != GooseneckEnvironment)
            {
                GooseneckEnvironment = newSettings.GooseneckEnvironment;
                Gooseneck.MicrophoneEnvironmentChanged.Invoke(this, (int)GooseneckEnvironment);
            }

            if (newSettings.GooseneckCompression != null && newSettings.GooseneckCompression != GooseneckCompression)
            {
                GooseneckCompression = newSettings.GooseneckCompression;
                // Compression is a bool? setting, so its delegate carries a bool rather than an
                // int.
                Gooseneck.MicrophoneCompressionChanged.Invoke(this, (bool)GooseneckCompression);
            }

            // The handset values follow the same rule as the gooseneck ones, but their delegates
            // are on Handset.
            if (newSettings.HandsetSpeakerLevel != null && newSettings.HandsetSpeakerLevel != HandsetSpeakerLevel)
            {
                HandsetSpeakerLevel = newSettings.HandsetSpeakerLevel;
                Handset.SpeakerLevelChanged.Invoke(this, (int)HandsetSpeakerLevel);
            }

            if (newSettings.HandsetMicrophoneLevel != null && newSettings.HandsetMicrophoneLevel != HandsetMicrophoneLevel)
            {
                HandsetMicrophoneLevel = newSettings.HandsetMicrophoneLevel;
                Handset.MicrophoneLevelChanged.Invoke(this, (int)HandsetMicrophoneLevel);
            }

            if (newSettings.HandsetOptimalDistance != null && newSettings.HandsetOptimalDistance != HandsetOptimalDistance)
            {
                HandsetOptimalDistance = newSettings.HandsetOptimalDistance;
                Handset.MicrophoneDistanceChanged.Invoke(this, (int)HandsetOptimalDistance);
            }

            if (newSettings.HandsetEnvironment != null && newSettings.HandsetEnvironment != HandsetEnvironment)
            {
                HandsetEnvironment = newSettings.HandsetEnvironment;
                Handset.MicrophoneEnvironmentChanged.Invoke(this, (int)HandsetEnvironment);
            }

            if (newSettings.HandsetCompression != null && newSettings.HandsetCompression != HandsetCompression)
            {
                HandsetCompression = newSettings.HandsetCompression;
                Handset.MicrophoneCompressionChanged.Invoke(this, (bool)HandsetCompression);
            }
        }

        public int? SpeakerLevel { get; set; }
        public int? MicrophoneLevel { get; set; }
        public int? GooseneckOptimalDistance { get; set; }
        public int? GooseneckEnvironment { get; set; }
        public bool? GooseneckCompression { get; set; }

        public int? HandsetSpeakerLevel { get; set; }
        public int? HandsetMicrophoneLevel { get; set; }
        public int? HandsetOptimalDistance { get; set; }
        public int? HandsetEnvironment { get; set; }
        public bool? HandsetCompression { get; set; }
   
        /// <summary>
        /// These are plain delegate fields, not events. Subscribers attach with +=, and any code in
        /// the assembly can also replace or invoke them.
        /// </summary>
        internal HandsetSettingsChangedEvents Handset = new HandsetSettingsChangedEvents();
        internal GooseneckMicSettingsChangedEvents Gooseneck = new GooseneckMicSettingsChangedEvents();

        /// <summary>
        /// Handset has one more delegate than Gooseneck, SpeakerLevelChanged, to match the extra
        /// HandsetSpeakerLevel value.
        /// </summary>
        internal class HandsetSettingsChangedEvents
        {
            internal EventHandler<int> SpeakerLevelChanged;
            internal EventHandler<int> MicrophoneLevelChanged;
            internal EventHandler<int> MicrophoneDistanceChanged;
            internal EventHandler<int> MicrophoneEnvironmentChanged;
            internal EventHandler<bool> MicrophoneCompressionChanged;
        }

        internal class GooseneckMicSettingsChangedEvents
        {
            internal EventHandler<int> MicrophoneLevelChanged;
            internal EventHandler<int> MicrophoneDistanceChanged;
            internal EventHandler<int> MicrophoneEnvironmentChanged;
            internal EventHandler<bool> MicrophoneCompressionChanged;
        }
    }
}
