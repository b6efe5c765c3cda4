/*
 * Builds the binary reply for a configuration exchange on top of the five-byte buffer it inherits
 * from TsmDeviceMessage. Byte 0 holds the error code and the bytes from index 1 hold a length. A
 * uint is four bytes, so it fills indices 1 to 4.
 */
using System.Xml.Serialization;
using Cyvavex.CAS.Common.Utilities;

namespace Cyvavex.CAS.Common.Messages.Tsm
{
    /// <summary>
    /// NOTE:  This message is NOT how the TSM is normally talked to!  This is a special case,
    /// from TSM to CAS only.
    /// </summary>
    public class TsmConfigurationMessage : TsmDeviceMessage
    {
        /// <summary>
        /// Stored as one byte. The values run from Success = 0 to UnrecognizedMessage = 10.
        /// </summary>
        public enum ErrorCode : byte
        {
            Success,
            OtherFailure,
            DeviceTypesDoNotMatch,
            InvalidCredentials,
            DeviceBusy,
            DeviceBooting,
            WriteError,
            ChecksumError,
            PasswordIsDefault,
            NeedsElevatedPrivileges,
            UnrecognizedMessage,

            // Denote last item in list.  Never used as error!
            // Alias for last valid error code.
            Last = UnrecognizedMessage
        };

        private const int _configurationErrorIndex = 0;
        private const int _configurationLengthIndex = 1;

        /// <summary>
        /// A negative length wraps when cast to uint, so -1 becomes 4294967295.
        /// </summary>
        public TsmConfigurationMessage(ErrorCode error, int length = 0)
        {
            this._data[_configurationErrorIndex] = (byte)error;
            Converter.SetUInt(_data, _configurationLengthIndex, (uint)length);
        }
    }
}
