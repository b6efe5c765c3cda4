/*
 * Sorts raw UDP datagrams by their first byte. Bytes 11 to 14 give a TsmDeviceRequest, and '<' is
 * read as XML through Message.Deserialize. Anything else, an empty buffer or a too-short binary
 * request comes back as null.
 */
using System.IO;

namespace Cyvavex.CAS.Common.Messages.Tsm
{
    public static class TsmMessageParser
    {
        // Device type, command option and a 32-bit checksum
        private const int _deviceRequestMinimumLength = 2 + sizeof(uint);

        /// <summary>
        /// Parses messages received from the TSM UDP socket
        /// </summary>
        /// <param name="buffer">The raw bytes</param>
        /// <returns>The parsed message or <b>null</b> 
        /// if the message is not recognized.</returns>
        public static object ParseTsmMessage(byte[] buffer)
        {
            object message = null;

            // An empty buffer skips the switch and returns null; a null buffer throws.
            if (buffer.Length > 0)
            {
                switch (buffer[0])
                {
                    case 11:
                    case 12:
                    case 13:
                    case 14:
                        // A buffer shorter than 6 bytes, for example 5 bytes starting with 12,
                        // returns null rather than failing in the constructor.
                        if (buffer.Length >= _deviceRequestMinimumLength)
                            message = new TsmDeviceRequest(buffer);
                        break;
                    case (byte)'<':
                        var ms = new MemoryStream(buffer);
                        var deserialized = Common.Message.Deserialize(ms);
                        // Only the first deserialized message is returned, and any others are
                        // dropped.
                        if (deserialized.Count > 0)
                            message = deserialized[0];
                        break;
                }
            }

            return message;
        }
    }
}
