/*
 * Decodes a binary device request and checks credentials against a checksum. Byte 0 is the device
 * type, byte 1 the command and bytes 2 to 5 a 32-bit checksum. ValidateCredentials rebuilds
 * "username:password", runs it through ChecksumGenerator and compares the result with that stored
 * value.
 */
using System;
using Cyvavex.CAS.Common.Utilities;
using Cyvavex.CAS.Common.Utilities.Definitions;

namespace Cyvavex.CAS.Common.Messages.Tsm
{
    public class TsmDeviceRequest
    {
        public enum CommandOptions : int
        {
            ReadConfiguration = 1,
            WriteConfiguration = 2
        }

        private CommandOptions _commandOption;
        private DeviceType _deviceType;
        private UInt32 _checksum;

        /// <summary>
        /// A constant that this type does not use itself.
        /// </summary>
        public const int Length = 128;
        /// <summary>
        /// <para>Alias for contained _commandOption.</para>
        /// </summary>
        public CommandOptions CommandOption
        {
            get { return _commandOption; }
            set { _commandOption = value; }
        }

        /// <summary>
        /// <para>Alias for contained _deviceType.</para>
        /// </summary>
        public DeviceType DeviceType
        {
            get { return _deviceType; }
            set { _deviceType = value; }
        }

        /// <summary>
        /// <para>Alias for contained _checksum</para>
        /// </summary>
        public UInt32 Checksum
        {
            get { return _checksum; }
            set { _checksum = value; }
        }

        /// <summary>
        /// Reads at least 6 bytes, which TsmMessageParser ensures before it calls this. The enum
        /// casts accept any byte, including values with no named member.
        /// </summary>
        public TsmDeviceRequest(byte[] data)
        {
            DeviceType = (DeviceType)data[0];
            CommandOption = (CommandOptions)data[1];
            Checksum = Converter.GetUInt(data, 2);
        }

        /// <summary>
        /// A null password gives false without computing anything. The username must not be null,
        /// since its Length is read.
        /// </summary>
        public bool ValidateCredentials(string username, string password)
        {
            var isValid = false;

            if (password != null)
            {
                // For "admin" and "abc" the text is "admin:abc", and len is 5 + 3 + 1 = 9.
                var len = username.Length + password.Length + 1;
                var credentials = new byte[len];
                Converter.SetString(credentials, 0, username + ":" + password, len);

                var checksumGenerator = new ChecksumGenerator();
                if (checksumGenerator.GenerateChecksum(credentials, (uint)len) == Checksum)
                {
                    isValid = true;
                }
            }

            return isValid;
        }
    }
}
