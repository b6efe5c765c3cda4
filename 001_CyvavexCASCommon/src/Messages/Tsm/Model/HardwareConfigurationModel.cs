/*
 * Holds per-position hardware settings: network settings, a key-combo switch and speaker,
 * microphone and pickup values for the gooseneck and handset. Audio values are nullable, and each
 * has a ShouldSerializeX method, which XmlSerializer calls to leave out the element while the
 * value is null. A settings file therefore lists only the levels that were set. The copy
 * constructor gives the copy its own NetworkSettings and copies every audio value.
 */
using System.Xml.Serialization;
using Cyvavex.CAS.Common.Network;
using Cyvavex.CAS.Common.Utilities;

namespace Cyvavex.CAS.Common.Messages.Tsm.Model
{
    public class HardwareConfigurationModel
    {
        [XmlElement(ElementName = "NetworkSettings")]
        public NetworkSettings NetworkSettings { get; set; } = new NetworkSettings();

        [XmlElement(ElementName = "LaunchConsoleAdministratorServiceGUIKeyComboEnabled")]
        public bool LaunchConsoleAdministratorServiceGUIKeyComboEnabled { get; set; } = true;

        public HardwareConfigurationModel()
        {
            // no-op
        }

        /// <summary>
        /// The source and its NetworkSettings must not be null. Each nullable value is copied as
        /// is, so unset stays unset.
        /// </summary>
        public HardwareConfigurationModel(HardwareConfigurationModel model)
        {
            // The copy gets a NetworkSettings object of its own, built from the source's settings,
            // so the two models do not share it.
            NetworkSettings = new NetworkSettings(model.NetworkSettings);
            NetworkSettings.CopyValidParameters(model.NetworkSettings);
            LaunchConsoleAdministratorServiceGUIKeyComboEnabled =
                model.LaunchConsoleAdministratorServiceGUIKeyComboEnabled;
            SpeakerLevel = model.SpeakerLevel;
            MicrophoneLevel = model.MicrophoneLevel;
            GooseneckOptimalDistance = model.GooseneckOptimalDistance;
            GooseneckEnvironment = model.GooseneckEnvironment;
            GooseneckCompression = model.GooseneckCompression;

            HandsetSpeakerLevel = model.HandsetSpeakerLevel;
            HandsetMicrophoneLevel = model.HandsetMicrophoneLevel;
            HandsetOptimalDistance = model.HandsetOptimalDistance;
            HandsetEnvironment = model.HandsetEnvironment;
            HandsetCompression = model.HandsetCompression;
        }

        [XmlElement(ElementName = "SpeakerLevel")]
        public int? SpeakerLevel { get; set; }

        /// <summary>
        /// A null level leaves out the element, while 5 writes
        /// &lt;SpeakerLevel&gt;5&lt;/SpeakerLevel&gt;.
        /// </summary>
        public bool ShouldSerializeSpeakerLevel()
        {
            return SpeakerLevel != null;
        }

        [XmlElement(ElementName = "MicrophoneLevel")]
        public int? MicrophoneLevel { get; set; }

        public bool ShouldSerializeMicrophoneLevel()
        {
            return MicrophoneLevel != null;
        }

        /// <summary>
        /// The gooseneck and handset pickup values have no XmlElement attribute, so each element
        /// takes its property name.
        /// </summary>
        public int? GooseneckOptimalDistance { get; set; }

        public bool ShouldSerializeGooseneckOptimalDistance()
        {
            return GooseneckOptimalDistance != null;
        }

        public int? GooseneckEnvironment { get; set; }

        public bool ShouldSerializeGooseneckEnvironment()
        {
            return GooseneckEnvironment != null;
        }

        /// <summary>
        /// Nullable, so "not set" stays separate from false and is left out of the XML.
        /// </summary>
        public bool? GooseneckCompression { get; set; }

        public bool ShouldSerializeGooseneckCompression()
        {
            return GooseneckCompression != null;
        }

        [XmlElement(ElementName = "HandsetSpeakerLevel")]
        public int? HandsetSpeakerLevel { get; set; }

        public bool ShouldSerializeHandsetSpeakerLevel()
        {
            return HandsetSpeakerLevel != null;
        }

        [XmlElement(ElementName = "HandsetMicrophoneLevel")]
        public int? HandsetMicrophoneLevel { get; set; }

        public bool ShouldSerializeHandsetMicrophoneLevel()
        {
            return HandsetMicrophoneLevel != null;
        }

        public int? HandsetOptimalDistance { get; set; }

        public bool ShouldSerializeHandsetOptimalDistance()
        {
            return HandsetOptimalDistance != null;
        }

        public int? HandsetEnvironment { get; set; }

        public bool ShouldSerializeHandsetEnvironment()
        {
            return HandsetEnvironment != null;
        }

        /// <summary>
        /// Like GooseneckCompression, a null value is left out of the XML.
        /// </summary>
        public bool? HandsetCompression { get; set; }

        public bool ShouldSerializeHandsetCompression()
        {
            return HandsetCompression != null;
        }
    }
}
