/*
 * Identifies the attached console model and reads or writes its serial number through
 * NativeMethods. ReadModuleType, which Initialize calls, scans module slots, records the audio
 * core as a HardwareDeviceType and notes whether a sidecar is present. GetSerialNumber depends on
 * that result and returns "N/A" until a TWB505 or TWB510 has been detected. Serial reads decode a
 * fixed-size byte buffer, and SetSerialNumber refuses to write when a serial is already present.
 * Errors come back as strings or log entries rather than exceptions.
 */
using System;
using System.Text;
using NLog;
using Cyvavex.CAS.Common.Utilities;
using Cyvavex.CAS.Common.Utilities.Definitions;
using Cyvavex.CAS.Common.Utilities.Extensions;

namespace TIProInterface
{
    public class DeviceInterface
    {
        private readonly ILogger Logger;
        /// <summary>
        /// Set only by ReadModuleType, which assigns true but never false.
        /// </summary>
        public bool SidecarDetected { get; private set; }
        /// <summary>
        /// Stays Unknown until ReadModuleType finds a BF07 or BF22 module; the internal setter also
        /// lets other code in the assembly assign it.
        /// </summary>
        public HardwareDeviceType HardwareDevice { get; internal set; } = HardwareDeviceType.Unknown;

        internal DeviceInterface(ILogger logger)
        {
            Logger = logger;
        }

        public void Initialize()
        {
            ReadModuleType();
        }

        public string GetSerialNumber()
        {
            var serial = "N/A";
            // Without a detected supported model, "N/A" is returned and no native call is made.
            if (HardwareDevice == HardwareDeviceType.TWB505 || HardwareDevice == HardwareDeviceType.TWB510)
            {
                var (errorCode, result) = GetSerialNumberInternal();
                switch (errorCode)
                {
                    // On success the decoded, upper-cased text is returned as is.
                    case NativeMethods.API_ERR_None:
                    {
                        serial = result;
                    }
                        break;
                    case NativeMethods.API_ERR_Unknown:
                        serial = "Error Retrieving Serial Number";
                        Logger.Error(message: "HIDGetCustomSerialNumber() failed. Error=Unknown");
                        break;
                    case NativeMethods.API_ERR_NoStringDescriptor:
                        serial = "Serial number not set";
                        Logger.Error("HIDGetCustomSerialNumber() failed. Serial not set");
                        break;
                    // Any other code keeps "N/A" and is only logged.
                    default:
                        Logger.Error($"HIDGetCustomSerialNumber() failed. Error={errorCode}");
                        break;
                }
            }

            return serial;
        }

        private (int, string) GetSerialNumberInternal()
        {
            // The buffer holds twice the maximum length in bytes, while the native call is told
            // the maximum length itself.
            var buffer = new byte[NativeMethods.HIDMAX_SERIALNUMBER_LENGTH * 2]; //each char is 2 bytes in length including padding.
            var error = NativeMethods.HIDGetCustomSerialNumber(buffer, NativeMethods.HIDMAX_SERIALNUMBER_LENGTH);
            var serial = "";
            if (error == NativeMethods.API_ERR_None)
            {
                // Decoded as UTF-8, with trailing NULs trimmed, then upper-cased. On any error the
                // serial stays empty, and SetSerialNumber reads that empty string as "not yet
                // set".
                serial = Encoding.UTF8.GetString(buffer).TrimEnd('\0').ToUpper();
            }

            return (error, serial);
        }

        public string SetSerialNumber(string serial)
        {
            // Only the text is used, so a failed read also gives an empty string and the write
            // goes ahead.
            string currentSerial = GetSerialNumberInternal().Item2;

            if (!string.IsNullOrEmpty(currentSerial))
            {
                return $"Error: Unable to set Serial Number: already set to {currentSerial}";
            }

            if (string.IsNullOrEmpty(serial))
            {
                return $"Error: Cannot set serial number to empty";
            }

            // Exactly HIDMAX_SERIALNUMBER_LENGTH characters are required; shorter strings fail
            // just as longer ones do.
            if (serial.Length != NativeMethods.HIDMAX_SERIALNUMBER_LENGTH)
            {
                return
                    $"Error: Serial number must be {NativeMethods.HIDMAX_SERIALNUMBER_LENGTH} digits";
            }

            // The length passed is the UTF-8 byte count, which equals the character count only
            // when every character encodes as one byte.
            var bytes = Encoding.UTF8.GetBytes(serial);
            var error = NativeMethods.HIDSetCustomSerialNumber(bytes, (byte)bytes.Length);
            if (error != NativeMethods.API_ERR_None)
            {
                return $"Error: SetSerial() returned error code {error}";
            }

            return "Success";
        }

        /// <summary>
        /// Check if the sidecar is plugged in and save the result for checking later
        /// </summary>
        public void ReadModuleType()
        {
            // Counts Matrix modules across all slots; other module types do not affect the count.
            int nMatrixCount = 0;

            // Search all the plugged modules for Matrix or BF07 or BF22
            for (short i = 0; i < 10; i++)
            {
                byte vmajor = 0;
                byte vminor = 0;
                byte vrelease = 0;
                NativeMethods.ModuleTypes moduleType = NativeMethods.ModuleTypes.Unknown;
                byte audioCoreLinkProtocol = 0;
                // Slots 0 to 9 are queried and the return value is not checked; if a call leaves
                // moduleType untouched, it stays Unknown and the slot is skipped.
                NativeMethods.HIDGetModuleVersionEx(i, ref vmajor, ref vminor, ref vrelease, ref moduleType, ref audioCoreLinkProtocol);

                // Each match overwrites HardwareDevice, so if both core types are present, the one
                // in the higher slot wins.
                if (moduleType == NativeMethods.ModuleTypes.BF07)
                {
                    HardwareDevice = HardwareDeviceType.TWB505;
                }
                else if (moduleType == NativeMethods.ModuleTypes.BF22)
                {
                    HardwareDevice = HardwareDeviceType.TWB510;
                }
                else if (moduleType == NativeMethods.ModuleTypes.Matrix)
                {
                    nMatrixCount++;
                }
            }

            // Check if what we found matches our expectations
            if (HardwareDevice == HardwareDeviceType.TWB505 && nMatrixCount >= 1)
            {
                // TWB505 needs at least one Matrix module and TWB510 at least two before a sidecar
                // counts; a TWB510 with one Matrix leaves SidecarDetected unchanged.
                SidecarDetected = true;
            }
            else if (HardwareDevice == HardwareDeviceType.TWB510 && nMatrixCount >= 2)
            {
                SidecarDetected = true;
            }
        }
    }
}
