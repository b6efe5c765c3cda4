/*
 * Drives the older audio core through NativeMethods calls that take a device selector, 0 for the
 * gooseneck (handsfree) microphone and 1 for the handset. Each setter checks its raw byte code
 * against a range, applies it with a Set call and, for level, threshold and distance, then
 * persists it with a matching Store call. Failures from either call are only logged, never thrown,
 * and the Store call runs even after a failed Set. Getters seed a local, let the native call
 * overwrite it, log a nonzero return and return the local, so a failed read yields the seed. The
 * nested enums name the raw codes and supply the bounds that the setters test against.
 */
using NLog;

namespace TIProInterface
{
    /// <summary>
    /// Audio interface class for JabraBF07 hardware device
    /// </summary>
    internal class BF07AudioInterface : AudioInterface
    {
        /// <summary>
        /// Selectors passed as the last argument of the microphone calls: every Gooseneck property
        /// passes 0 and every Handset microphone property passes 1.
        /// </summary>
        private const int BF07_DEVICE_HANDSFREE = 0;
        private const int BF07_DEVICE_HANDSET = 1;
        private const int BF07_DEVICE_HANDSFREE_HANDSET = 4;
        private const int BF07_DEVICE_ILLEGAL = 255;

        #region HandsFree Speaker and Microphone Level Enumerations

        /// <summary>
        /// Speaker level codes 0x00 to 0x0A, the same span that the HandsetSpeakerLevel setter
        /// accepts.
        /// </summary>
        private enum HandsetSpeakerLevelIncrement : byte
        {
            P4 = 0x00,
            P3 = 0x01,
            P2 = 0x02,
            P1 = 0x03,
            _0 = 0x03,
            M1 = 0x04,
            M2 = 0x05,
            M3 = 0x06,
            M4 = 0x07,
            M5 = 0x08,
            M6 = 0x09,
            M7 = 0x0A,
            Illegal = 0xFF
        }

        /// <summary>
        /// Microphone level codes 0x10 to 0x1E, the exact span that the handset and gooseneck level
        /// setters accept.
        /// </summary>
        private enum MicrophoneLevel : byte
        {
            P3 = 0x10,
            P2 = 0x11,
            P1 = 0x12,
            _0 = 0x13,
            M1 = 0x14,
            M2 = 0x15,
            M3 = 0x16,
            M4 = 0x17,
            M5 = 0x18,
            M6 = 0x19,
            M7 = 0x1A,
            M8 = 0x1B,
            M9 = 0x1C,
            M10 = 0x1D,
            M11 = 0x1E
        }

        #endregion

        internal BF07AudioInterface(ILogger logger) : base(logger)
        {

        }

        #region Speaker Levels

        /// <summary>
        /// Reads through a pointer to a stack local, which is why the property is marked unsafe; on
        /// a failed read the seed 0 is returned after logging.
        /// </summary>
        public override unsafe int HandsetSpeakerLevel
        {
            get
            {
                int level = 0;
                int result = NativeMethods.HIDBF07GetHandsetSpeakerLevel(&level);
                if (result != 0)
                    Logger.Error($"GetHandsetSpeakerLevel Return Value: {result}");

                return level;
            }

            set
            {
                // Only codes 0x00 to 0x0A pass; for example, 0x0B is logged as a warning and the
                // device is left untouched, so the caller gets no error back.
                if (value >= (int)HandsetSpeakerLevelIncrement.P4 && value <= (int)HandsetSpeakerLevelIncrement.M7)
                {
                    //Set the Speaker Level
                    int result = NativeMethods.HIDBF07SetHandsetSpeakerLevel(value);
                    if (result != 0)
                        Logger.Error($"HIDBF07SetHandsetSpeakerLevel Return Code: {result}");

                    //Store the New Speaker Level
                    result = NativeMethods.HIDBF07StoreHandsetSpeakerLevel(value);
                    if (result != 0)
                        Logger.Error($"HIDBF07StoreHandsetSpeakerLevel Return Code: {result}");
                }
                else 
                    Logger.Warn($"Value '{value}' out of expected range");
            }
        }

        #endregion

        #region Microphone Levels

        public override unsafe int HandsetMicrophoneLevel
        {
            get
            {
                // Seeded with 0x10, the lowest valid microphone code, so a failed read still
                // returns a value inside the setter's range.
                int level = 0x10;
                int result = NativeMethods.HIDBF07GetMicrophoneLevel(&level, BF07_DEVICE_HANDSET);
                if (result != 0)
                    Logger.Error($"GetHandsetMicrophoneLevel Return Value: {result}");

                return level;
            }

            set
            {
                // Accepts 0x10 to 0x1E only; a caller passing a zero-based level such as 5 is
                // rejected with a warning.
                if (value >= (int)MicrophoneLevel.P3 && value <= (int)MicrophoneLevel.M11)
                {
                    //Set the Microphone Level
                    int result = NativeMethods.HIDBF07SetMicrophoneLevel(value, BF07_DEVICE_HANDSET);
                    if (result != 0)
                        Logger.Error($"HIDBF07SetMicrophoneLevel Return Code: {result}");

                    //Store the New Microphone
                    result = NativeMethods.HIDBF07StoreMicrophoneLevel(value, BF07_DEVICE_HANDSET);
                    if (result != 0)
                        Logger.Error($"HIDBF07StoreMicrophoneLevel Return Code: {result}");
                }
                else
                    Logger.Warn($"Value '{value}' out of expected range");
            }
        }

        /// <summary>
        /// Follows the same read, set and store sequence as the handset level, but uses the
        /// handsfree selector 0.
        /// </summary>
        public override unsafe int GooseneckMicrophoneLevel
        {
            get
            {
                int level = 0x10;
                int result = NativeMethods.HIDBF07GetMicrophoneLevel(&level, BF07_DEVICE_HANDSFREE);
                if (result != 0)
                    Logger.Error($"GetMicrophoneLevel Return Value: {result}");

                return level;
            }

            set
            {
                if (value >= (int)MicrophoneLevel.P3 && value <= (int)MicrophoneLevel.M11)
                {
                    //Set the Microphone Level
                    int result = NativeMethods.HIDBF07SetMicrophoneLevel(value, BF07_DEVICE_HANDSFREE);
                    if (result != 0)
                        Logger.Error($"HIDBF07SetMicrophoneLevel Return Code: {result}");

                    //Store the New Microphone
                    result = NativeMethods.HIDBF07StoreMicrophoneLevel(value, BF07_DEVICE_HANDSFREE);
                    if (result != 0)
                        Logger.Error($"HIDBF07StoreMicrophoneLevel Return Code: {result}");
                }
                else
                    Logger.Warn($"Value '{value}' out of expected range");
            }
        }

        #endregion

        #region Noise Environment

        /// <summary>
        /// Min and Max alias High and VeryLow, so the valid span is 0x10 to 0x14 and the aliases
        /// act as the range bounds in SetNoiseThreshold.
        /// </summary>
        public enum MicrophoneNoiseThreshold : byte
        {
            Min = 0x10,
            High = 0x10,
            Mid = 0x11,
            Low = 0x12,
            Lower = 0x13,
            VeryLow = 0x14,
            Max = 0x14
        }

        /// <summary>
        /// The int is cast to byte before it becomes the enum, so only the low 8 bits count: 0x111
        /// becomes 0x11 (Mid) and is accepted. The getter converts the enum back through byte.
        /// </summary>
        public override int GooseneckMicrophoneEnvironment
        {
            get => (byte) 
                GetNoiseThreshold(BF07_DEVICE_HANDSFREE);

            set => 
                SetNoiseThreshold(BF07_DEVICE_HANDSFREE, (MicrophoneNoiseThreshold)(byte)value);
        }

        /// <summary>
        /// Same as the gooseneck environment, but for the handset selector 1.
        /// </summary>
        public override int HandsetMicrophoneEnvironment
        {
            get => (byte)
                GetNoiseThreshold(BF07_DEVICE_HANDSET);
            
            set =>
                SetNoiseThreshold(BF07_DEVICE_HANDSET, (MicrophoneNoiseThreshold)(byte)value);
        }

        /// <summary>
        /// Seeds 0x12 (Low), so a failed read reports Low. The raw int is cast straight to the
        /// enum, so any reply is returned as is, even outside the named codes.
        /// </summary>
        private MicrophoneNoiseThreshold GetNoiseThreshold(int device)
        {
            int threshold = 0x12;
            int result = NativeMethods.HIDBF07GetMicrophoneThreshold(ref threshold, device);
            if (result != 0)
                Logger.Error($"HIDBF07GetMicrophoneThreshold failed. Result={result}");
            
            return (MicrophoneNoiseThreshold)threshold;
        }

        private void SetNoiseThreshold(int device, MicrophoneNoiseThreshold value)
        {
            // The comparison uses the enum's underlying bytes, 0x10 to 0x14; for example, 0x15 is
            // warned about and neither Set nor Store is called.
            if (value >= MicrophoneNoiseThreshold.Min && value <= MicrophoneNoiseThreshold.Max)
            {
                int result = NativeMethods.HIDBF07SetMicrophoneThreshold((byte)value, device);
                if (result != 0)
                    Logger.Error($"HIDBF07SetMicrophoneThreshold failed. Result={result}");

                result = NativeMethods.HIDBF07StoreMicrophoneThreshold((byte)value, device);
                if (result != 0)
                    Logger.Error($"HIDBF07StoreMicrophoneThreshold failed. Result={result}");
            }
            else
                Logger.Warn($"Value '{value}' out of expected range");
        }

        #endregion

        #region EchoCancellation 

        /// <summary>
        /// Raw echo state codes. Only a reply of exactly 0x1F counts as enabled; anything else,
        /// including the seed 0 left by a failed read, counts as off.
        /// </summary>
        private enum EchoCancellationState : byte
        {
            Off = 0x0F,
            On = 0x1F
        }

        /// <summary>
        /// Not part of the AudioInterface contract, so it is reachable only through a
        /// BF07AudioInterface reference. Enabling and disabling use separate native calls, and no
        /// Store call follows.
        /// </summary>
        public bool EchoCancellation
        {
            get
            {
                int result = 0x00;

                if (NativeMethods.HIDBF07GetEchoState(ref result) != 0)
                    Logger.Error($"HIDBF07GetEchoState failed");

                return result == (int)EchoCancellationState.On;
            }
            set
            {
                if (value)
                {
                    int result = NativeMethods.HIDBF07EnableEcho();
                    if (result != 0) 
                      Logger.Error($"HIDBF07EnableEcho failed. Result={result}");
                }
                else
                {
                    int result = NativeMethods.HIDBF07DisableEcho();
                    if (result != 0)
                        Logger.Error($"HIDBF07DisableEcho failed. Result={result}");
                }
            }
        }

        #endregion

        #region Microphone Optimum Distance


        /// <summary>
        /// Gooseneck distance codes 0x0A to 0x14; M2 and P8 bound the GooseneckMicrophoneDistance
        /// setter.
        /// </summary>
        public enum GooseneckMicrophoneOptimalDistance : byte
        {
            M2 = 0x0A,
            M1 = 0x0B,
            _0 = 0x0C,
            P1 = 0x0D,
            P2 = 0x0E,
            P3 = 0x0F,
            P4 = 0x10,
            P5 = 0x11,
            P6 = 0x12,
            P7 = 0x13,
            P8 = 0x14
        }

        /// <summary>
        /// Handset distance codes 0x07 to 0x11, a window that differs from the gooseneck one at
        /// both ends.
        /// </summary>
        public enum HandsetMicrophoneOptimalDistance : byte
        {
            M5 = 0x07,
            M4 = 0x08,
            M3 = 0x09,
            M2 = 0x0A,
            M1 = 0x0B,
            _0 = 0x0C,
            P1 = 0x0D,
            P2 = 0x0E,
            P3 = 0x0F,
            P4 = 0x10,
            P5 = 0x11
        }

        public override int GooseneckMicrophoneDistance
        {
            get => (byte)
                GetOptimalDistance(BF07_DEVICE_HANDSFREE);
           
            set
            {
                // For example, 0x09 is rejected here, although the handset setter would accept it.
                if (value >= (int) GooseneckMicrophoneOptimalDistance.M2 &&
                    value <= (int) GooseneckMicrophoneOptimalDistance.P8)
                    SetOptimalDistance(BF07_DEVICE_HANDSFREE, value);
                else
                    Logger.Warn($"GooseneckMicrophoneDistance value '{value}' out of expected range");
            }
        }

        public override int HandsetMicrophoneDistance
        {
            get => (byte)
                GetOptimalDistance(BF07_DEVICE_HANDSET);

            set
            {
                // Accepts 0x07 to 0x11; 0x12 would pass the gooseneck check but is rejected here.
                if (value >= (int)HandsetMicrophoneOptimalDistance.M5 &&
                    value <= (int)HandsetMicrophoneOptimalDistance.P5)
                    SetOptimalDistance(BF07_DEVICE_HANDSET, value);
                else
                    Logger.Warn($"HandsetMicrophoneDistance: value '{value}' out of expected range");
            }
        }

        /// <summary>
        /// Serves both devices, so the handset reading is also typed as the gooseneck enum; both
        /// properties cast it back to byte, which keeps the numeric code unchanged. The seed 0x0C
        /// is the _0 code and is what a failed read returns.
        /// </summary>
        private GooseneckMicrophoneOptimalDistance GetOptimalDistance(int device)
        {
            int result = (byte)GooseneckMicrophoneOptimalDistance._0;
            int ret = NativeMethods.HIDBF07GetMicrophoneOptimalDistance(ref result, device);
            if (ret != 0)
                Logger.Error($"HIDBF07GetMicrophoneOptimalDistance failed. Result={ret}");

            return (GooseneckMicrophoneOptimalDistance)(byte)result;
        }
        
        /// <summary>
        /// Does no range check itself and relies on the property setters to validate first. Set
        /// then Store, with each failure only logged.
        /// </summary>
        private void SetOptimalDistance(int device, int value)
        {
            int result = NativeMethods.HIDBF07SetMicrophoneOptimalDistance(value, device);
            if (result != 0)
                Logger.Error($"HIDBF07SetMicrophoneOptimalDistance failed. Result={result}");

            result = NativeMethods.HIDBF07StoreMicrophoneOptimalDistance(value, device);
            if (result != 0)
                Logger.Error($"HIDBF07StoreMicrophoneOptimalDistance failed. Result={result}");
        }

        #endregion

        #region Microphone Compression

        /// <summary>
        /// Off is 0x10 and On is 0x11, so false and true are not sent as 0 and 1.
        /// </summary>
        private enum MicCompressionState : byte
        {
            Off = 0x10,
            On = 0x11
        }

        public override bool GooseneckMicrophoneCompression
        {
            get => GetCompression(BF07_DEVICE_HANDSFREE);
            set => SetCompression(BF07_DEVICE_HANDSFREE, value);
        }

        public override bool HandsetMicrophoneCompression
        {
            get => GetCompression(BF07_DEVICE_HANDSET);
            set => SetCompression(BF07_DEVICE_HANDSET, value);
        }

        /// <summary>
        /// Only an exact 0x11 reads as on; the seed 0 means a failed read reports compression off.
        /// </summary>
        private bool GetCompression(int device)
        {
            int result = 0;
            int ret = NativeMethods.HIDBF07GetMicrophoneCompression(ref result, device);
            if (ret != 0)
                Logger.Error($"HIDBF07GetMicrophoneCompression failed. Result={ret}");

            return result == (int) MicCompressionState.On;
        }

        /// <summary>
        /// Unlike the level, threshold and distance settings, no Store call follows the Set call.
        /// </summary>
        private void SetCompression(int device, bool value)
        {
            int result = NativeMethods.HIDBF07SetMicrophoneCompression(value ? (int) MicCompressionState.On : (int) MicCompressionState.Off, device);
            if (result != 0)
                Logger.Error($"HIDBF07SetMicrophoneCompression failed. Result={result}");
        }

        #endregion
    }
}
