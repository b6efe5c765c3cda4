/*
 * Defines the settings that every audio back end exposes as plain ints and bools, so callers can
 * adjust the handset speaker and both microphones without knowing which core is attached; the
 * factory picks the subclass.
 */
using NLog;

namespace TIProInterface
{
    public abstract class AudioInterface
    {
        /// <summary>
        /// Shared with subclasses, which log every nonzero native result through it.
        /// </summary>
        protected ILogger Logger;

        internal AudioInterface(ILogger logger)
        {
            Logger = logger;
        }

        #region Audio Levels

        /// <summary>
        /// Setting the speaker level with a value out of range (0 to 10) is simply ignored.
        /// </summary>
        public abstract int HandsetSpeakerLevel { get; set; }

        public abstract int HandsetMicrophoneLevel { get; set; }
        public abstract int HandsetMicrophoneDistance { get; set; }
        public abstract bool HandsetMicrophoneCompression { get; set; }
        public abstract int HandsetMicrophoneEnvironment { get; set; }

        public abstract int GooseneckMicrophoneLevel { get; set; }
        public abstract int GooseneckMicrophoneDistance { get; set; }
        public abstract bool GooseneckMicrophoneCompression { get; set; }
        public abstract int GooseneckMicrophoneEnvironment { get; set; }

        #endregion
    }
}
