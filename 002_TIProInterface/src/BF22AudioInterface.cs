/*
 * Drives the newer audio core. Handset settings go through HIDHandset calls addressed by
 * HANDSET_INDEX, and gooseneck settings go through HIDBF22 calls that take an active flag instead
 * of a device selector. The constructor makes one native handset call before any property is used.
 * Handset setters apply and then store each value, while each gooseneck setter makes a single call
 * with the active flag set to true. Getters seed a local, log a nonzero native result and return
 * the local, and several reads fill a second out value that is then discarded. Failures are logged
 * at Info or Error level and never thrown.
 */
using NLog;

namespace TIProInterface
{
    /// <summary>
    /// Audio interface class for JabraBF22 hardware device
    /// </summary>
    internal class BF22AudioInterface : AudioInterface
    {
        #region HandsFree and Handset Speaker and Microphone Level Enumerations   

        /// <summary>
        /// Speaker codes 0x00 to 0x0A; the HandsetSpeakerLevel setter tests the same bounds as
        /// literals.
        /// </summary>
        private enum HandsetSpeakerLevelIncrement : byte
        {
            P2 = 0x00,
            P1 = 0x01,
            _0 = 0x02,            
            M1 = 0x03,
            M2 = 0x04,
            M3 = 0x05,
            M4 = 0x06,
            M5 = 0x07,
            M6 = 0x08,
            M7 = 0x09,
            M8 = 0x0A,
            Illegal = 0xFF
        }

        /// <summary>
        /// Microphone Level Increment Constants
        /// </summary>
        /// <remarks>These values can be assigned to the MicrophoneLevelIncrement
        /// property for setting the level of the active microphone.  The setting
        /// can also be stored by the unit's firmware which makes it active each
        /// time the unit is taken off hook.</remarks>
        private enum BF22MicrophoneLevelIncrement : byte
        {
            /// <summary>
            /// P3 at 0x10 and M11 at 0x1E bound the GooseneckMicrophoneLevel setter, which sends
            /// these codes unchanged.
            /// </summary>
            P3  = 0x10,
            P2  = 0x11,
            P1  = 0x12,
            _0  = 0x13,
            M1  = 0x14,
            M2  = 0x15,
            M3  = 0x16,
            M4  = 0x17,
            M5  = 0x18,
            M6  = 0x19,
            M7  = 0x1A,
            M8  = 0x1B,
            M9  = 0x1C,
            M10 = 0x1D,
            M11 = 0x1E
        }

        /// <summary>
        /// Raw handset attenuation codes 0x00 to 0x0E as the handset native calls take them.
        /// HandsetMicrophoneLevel adds bit 0x10 on read and strips it on write, which exposes the
        /// same 0x10 to 0x1E range as the level codes.
        /// </summary>
        public enum HandsetMicrophoneLevelIncrement : byte
        {
            Att0 = 0x00,
            Att1 = 0x01,
            Att2 = 0x02,
            Att3 = 0x03,
            Att4 = 0x04,
            Att5 = 0x05,
            Att6 = 0x06,
            Att7 = 0x07,
            Att8 = 0x08,
            Att9 = 0x09,
            Att10 = 0x0A,
            Att11 = 0x0B,
            Att12 = 0x0C,
            Att13 = 0x0D,
            Att14 = 0x0E
        }

        #endregion

        /// <summary>
        /// Passed as the first argument of every HIDHandset call in this class.
        /// </summary>
        private const int HANDSET_INDEX = 1;

        /// <summary>
        /// Creating this object talks to the hardware at once, because the constructor makes the
        /// on-hook settings call. The factory does this whenever it is given TWB510.
        /// </summary>
        public BF22AudioInterface(ILogger logger) : base(logger)
        {
            Initialize();
        }

        private void Initialize()
        {
            //NOTE: The following was added to fix an issue whereby pressing the speakerphone button on the handset would
            //      terminate the call and mute the line.  When called during initialization, this will cause the behavior
            //      to match the TWB510 reference implementation.
            int result = NativeMethods.HIDHandsetHAAEnableOnHookSettings(HANDSET_INDEX);
            // A nonzero result is logged at Info level only, and construction still completes.
            if (result != 0)
                Logger.Info($"HIDHandsetHAAEnableOnHookSettings Return Code: {result}");
        }

        #region Speaker Levels

        /// <summary>
        /// Reads through a pointer to the local seeded with 0, which is returned after logging if
        /// the read fails.
        /// </summary>
        public override unsafe int HandsetSpeakerLevel
        {
            get
            {
                int level = 0;
                int result = NativeMethods.HIDHandsetGetSpeakerLevel(HANDSET_INDEX, &level);
                if (result != 0)
                    Logger.Error($"HIDHandsetGetSpeakerLevel Return Code: {result}");

                return level;
            }

            set
            {
                // Range 0x00 to 0x0A, as on BF07; both the set and the store calls run, the store
                // even after a failed set.
                if (value >= (int)HandsetSpeakerLevelIncrement.P2 && value <= (int)HandsetSpeakerLevelIncrement.M8)
                {
                    //Set the Active Speaker Level
                    int result = NativeMethods.HIDHandsetSetSpeakerLevel(HANDSET_INDEX, value);
                    if (result != 0) 
                        Logger.Error($"HIDHandsetSetSpeakerLevel Return Code: {result}");

                    //Store the New Speaker Level
                    result = NativeMethods.HIDHandsetStoreSpeakerLevel(HANDSET_INDEX, value);
                    if (result != 0)
                        Logger.Error($"HIDHandsetStoreSpeakerLevel Return Code: {result}");
                }
                else
                    Logger.Warn($"{nameof(HandsetSpeakerLevel)}: Value '{value}' out of expected range");
            }
        }

        #endregion

        #region Microphone Levels

        public override unsafe int HandsetMicrophoneLevel
        {
            get
            {
                int level = 0;
                int result = NativeMethods.HIDHandsetGetMicrophoneLevel(HANDSET_INDEX, &level);
                if (result != 0)
                    Logger.Info($"HIDHandsetGetMicrophoneLevel Return Code: {result}");
                
                // ORs in 0x10, so a raw attenuation of 0x03 is reported as 0x13, and a failed read
                // (seed 0) reports 0x10.
                return level | 0x10;
            }

            set
            {
                // Clears bit 0x10 before the range check, so both 0x13 and 0x03 become 3 and pass,
                // while 0x1F becomes 0x0F and is rejected.
                int inLvl = value & ~0x10;
                if (inLvl >= (int) HandsetMicrophoneLevelIncrement.Att0 && inLvl <= (int) HandsetMicrophoneLevelIncrement.Att14)
                {
                    // The set failure is logged at Info and the store failure at Error; both calls
                    // run regardless.
                    int result = NativeMethods.HIDHandsetSetMicrophoneLevel(HANDSET_INDEX, inLvl);
                    if (result != 0) 
                        Logger.Info($"HIDHandsetSetMicrophoneLevel Return Code: {result}");

                    result = NativeMethods.HIDHandsetStoreMicrophoneLevel(HANDSET_INDEX, inLvl);
                    if (result != 0)
                        Logger.Error($"HIDHandsetStoreMicrophoneLevel Return Code: {result}");
                }
                else
                    Logger.Info($"{nameof(HandsetMicrophoneLevel)}: Value '{value}' out of expected range");
            }
        }

        public override unsafe int GooseneckMicrophoneLevel
        {
            get
            {
                int masterLevel = 0x10;
                int subLevel = 0x10;
                // The native read fills two values, both seeded 0x10. Only the first is returned,
                // so a failed read yields 0x10.
                int result = NativeMethods.HIDBF22GetMicrophoneLevel(&masterLevel, &subLevel);
                if (result != 0)
                    Logger.Info($"GetMicrophoneLevel Return Code: {result}");

                return masterLevel;
            }

            set
            {
                // Range 0x10 to 0x1E. Unlike the handset level, no bit is stripped here, so a raw
                // 0x03 is rejected.
                if (value  >= (int) BF22MicrophoneLevelIncrement.P3 && value <= (int) BF22MicrophoneLevelIncrement.M11)
                {
                    bool isActive = true; // those values are not relevant anymore for audio cores protocol 2
                    
                    // A single call with no separate store step, unlike the handset path.
                    int result = NativeMethods.HIDBF22SetMicrophoneLevel(value, isActive);
                    if (result != 0)
                        Logger.Info($"HIDBF22SetMicrophoneLevel Return Code: {result}");
                }
                else
                    Logger.Info($"{nameof(GooseneckMicrophoneLevel)}: Value '{value}' out of expected range");
            }
        }

        #endregion

        #region Noise Environment

        /// <summary>
        /// Off 0x10 and On 0x11 are the codes that both compression setters send.
        /// </summary>
        private enum MicCompressionState : byte
        {
            Off = 0x10,
            On = 0x11
        }

        /// <summary>
        /// Min and Max alias High and VeryLow, giving the 0x10 to 0x14 bounds that both environment
        /// setters use.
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
        /// No byte cast is applied here, so the setter tests the full int: 0x111 is rejected,
        /// whereas the BF07 setter would truncate it to 0x11.
        /// </summary>
        public override int HandsetMicrophoneEnvironment
        {
            get
            {
                // The seed 0x11 (Mid) is returned if the read fails.
                int threshold = 0x11;
                int result = NativeMethods.HIDHandsetGetMicrophoneThreshold(HANDSET_INDEX, ref threshold);
                if (result != 0)
                    Logger.Error($"HIDHandsetGetMicrophoneThreshold failed. Result={result}");

                return threshold;
            }
            
            set
            {
                // Values 0x10 to 0x14 are set and then stored; anything else only produces a
                // warning.
                if (value >= (int) MicrophoneNoiseThreshold.Min && value <= (int) MicrophoneNoiseThreshold.Max)
                {
                    int result = NativeMethods.HIDHandsetSetMicrophoneThreshold(HANDSET_INDEX, value);
                    if (result != 0)
                        Logger.Error($"HIDHandsetSetMicrophoneThreshold failed. Result={result}");

                    result = NativeMethods.HIDHandsetStoreMicrophoneThreshold(HANDSET_INDEX, value);
                    if (result != 0)
                        Logger.Error($"HIDHandsetStoreMicrophoneThreshold Return Code: {result}");
                }
                else
                    Logger.Warn($"HandsetMicrophoneEnvironment value '{value}' out of expected range");
            }
        }

        public override int GooseneckMicrophoneEnvironment
        {
            get
            {
                int threshold = 0x11;
                int isActive = 0x11;
                // The second out value is seeded and then discarded; only the threshold is
                // returned, or 0x11 if the read fails.
                int result = NativeMethods.HIDBF22GetMicrophoneThreshold(ref threshold, ref isActive);
                if (result != 0)
                    Logger.Error($"HIDBF22GetMicrophoneThreshold failed. Result={result}");

                return threshold;
            }
            
            set
            {
                if (value >= (int) MicrophoneNoiseThreshold.Min && value <= (int) MicrophoneNoiseThreshold.Max)
                {
                    // A single call with the active flag true and no store step.
                    int result = NativeMethods.HIDBF22SetMicrophoneThreshold(value, true);
                    if (result != 0)
                        Logger.Error($"HIDBF22SetMicrophoneThreshold failed. Result={result}");
                }
                else
                    Logger.Warn($"GooseneckMicrophoneEnvironment value '{value}' out of expected range");
            }
        }

        #endregion

        #region EchoCancellation 

        /// <summary>
        /// Codes are passed to and from the native mode call without translation, so the getter can
        /// return a value outside the named members. Mask and OnBoth share 0x03.
        /// </summary>
        public enum EchoCancellationState: byte
        {
            Off = 0x00,
            OnLeft = 0x01,
            OnRight = 0x02,
            OnBoth = 0x03,
            Void = 0x07,
            Mask = 0x03
        }

        /// <summary>
        /// Typed with this class's own enum rather than bool, so it is not an override and is
        /// reachable only through a BF22AudioInterface reference. The setter sends the code without
        /// any range check.
        /// </summary>
        public EchoCancellationState EchoCancellation
        {
            get
            {
                int result = 0x00;
                int mode = 0x00;

                // The mode value is discarded; the result is seeded 0, so a failed read reports
                // Off.
                if (NativeMethods.HIDBF22GetEchoMode(ref result, ref mode) != 0) 
                    Logger.Error($"HIDBF22GetEchoState failed");
                
                // The byte cast keeps only the low 8 bits of the reply.
                return (EchoCancellationState)(byte) result;
            }
            set
            {
                int result = NativeMethods.HIDBF22SetEchoMode((byte) value);
                if (result != 0)
                    Logger.Error($"HIDBF22EnableEcho failed. Result={result}");
            }
        }

        #endregion

        #region Microphone Optimum Distance

        /// <summary>
        /// Gooseneck distance codes 0x0A to 0x14; M2 and P8 bound the setter.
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
        /// Handset distance codes 0x07 to 0x11; M5 and P5 bound the setter.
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
            get
            {
                int distance = 0x0C;
                int mode = 0x0C;
                // Both values are seeded 0x0C (the _0 code); only the distance is returned, and
                // the mode is dropped.
                int result = NativeMethods.HIDBF22GetMicrophoneOptimalDistance(ref distance, ref mode);
                if (result != 0)
                    Logger.Error($"HIDBF22GetMicrophoneOptimalDistance failed. Result={result}");

                return distance;
            }
             
            set
            {
                // For example, 0x09 is rejected here, although the handset distance setter accepts
                // it.
                if (value >= (int) GooseneckMicrophoneOptimalDistance.M2 &&
                    value <= (int) GooseneckMicrophoneOptimalDistance.P8)
                {
                    //NOTE: This implementation, as applied from TWB510 sample code, uses
                    //      hard coded TRUE.  Assumed to mean the new HandsFree level
                    //      will be used when taken off hook.
                    bool isActive = true;
                    // A single call; no store call follows for the gooseneck distance.
                    int result = NativeMethods.HIDBF22SetMicrophoneOptimalDistance(value, isActive);
                    if (result != 0)
                        Logger.Error($"HIDBF22SetMicrophoneOptimalDistance failed. Result={result}");
                }
                else
                    Logger.Warn($"GooseneckMicrophoneDistance value '{value}' out of expected range");
            }
        }

        public override int HandsetMicrophoneDistance
        {
            get
            {
                int distance = 0x0C;
                // Seeded 0x0C, so a failed read reports the _0 code.
                int result = NativeMethods.HIDHandsetHAAGetMicrophoneOptimalDistance(HANDSET_INDEX, ref distance);
                if (result != 0)
                    Logger.Error($"HIDHandsetHAAGetMicrophoneOptimalDistance failed. Result={result}");

                return distance;
            }

            set
            {
                // Values 0x07 to 0x11 are set and then stored, each step logged separately on
                // failure.
                if (value >= (int) HandsetMicrophoneOptimalDistance.M5 &&
                    value <= (int) HandsetMicrophoneOptimalDistance.P5)
                {
                    int result = NativeMethods.HIDHandsetHAASetMicrophoneOptimalDistance(HANDSET_INDEX, value);
                    if (result != 0)
                        Logger.Error($"HIDHandsetHAASetMicrophoneOptimalDistance failed. Result={result}");

                    result = NativeMethods.HIDHandsetHAAStoreMicrophoneOptimalDistance(HANDSET_INDEX, value);
                    if (result != 0)
                        Logger.Error($"HIDHandsetHAAStoreMicrophoneOptimalDistance failed. Result={result}");
                }
                else
                    Logger.Warn($"HandsetMicrophoneDistance: Value '{value}' out of expected range");
            }
        }

        #endregion

        #region Microphone Compression

        public override bool GooseneckMicrophoneCompression
        {
            get
            {
                int result = 0;
                int mode = 0;
                // The mode value is discarded; only an exact 0x11 reads as on, and the seed 0
                // means off if the read fails.
                int ret = NativeMethods.HIDBF22GetMicrophoneCompression(ref result, ref mode);
                if (ret != 0)
                    Logger.Error($"HIDBF22GetMicrophoneCompression failed. Result={ret}");

                return result == (int) MicCompressionState.On;
            }
            set
            {
                // Sends 0x11 or 0x10 with the active flag true; no store step follows.
                int result = NativeMethods.HIDBF22SetMicrophoneCompression(value ? (int) MicCompressionState.On : (int) MicCompressionState.Off, true);
                if (result != 0)
                    Logger.Error($"HIDBF22SetMicrophoneCompression failed. Result={result}");
            }
        }
        
        public override bool HandsetMicrophoneCompression
        {
            get
            {
                int  result = 0;
                int ret = NativeMethods.HIDHandsetGetMicrophoneCompression(HANDSET_INDEX, ref result);
                if (ret != 0)
                    Logger.Error($"HIDHandsetGetMicrophoneCompression failed. Result={ret}");

                // Only an exact 0x11 reads as on, as with the gooseneck; the seed 0 reports off if
                // the read fails.
                return result == (int)MicCompressionState.On;
            }

            set
            {
                // The same 0x10 or 0x11 code is set and then stored.
                int result = NativeMethods.HIDHandsetSetMicrophoneCompression(HANDSET_INDEX, value 
                                                                                    ? (int)MicCompressionState.On 
                                                                                    : (int)MicCompressionState.Off);
                if (result != 0) 
                    Logger.Error($"HIDHandsetSetMicrophoneCompression failed. Result={result}");

                result = NativeMethods.HIDHandsetStoreMicrophoneCompression(HANDSET_INDEX, value
                    ? (int)MicCompressionState.On
                    : (int)MicCompressionState.Off);
                if (result != 0)
                    Logger.Error($"HIDHandsetStoreMicrophoneCompression failed. Result={result}");
            }
        }

        #endregion
    }
}
