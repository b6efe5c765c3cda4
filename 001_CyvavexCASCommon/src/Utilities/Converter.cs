/*
 * Static helpers that read and write 16- and 32-bit integers, bit fields, flag bits, IPv4
 * addresses and fixed-length 8-bit strings at given offsets in byte buffers. Buffer integers are
 * stored in network (big-endian) order. Getters read with BitConverter and swap with
 * IPAddress.NetworkToHostOrder; setters swap with HostToNetworkOrder before copying the bytes in.
 * The methods do no bounds checks of their own, so callers must supply offsets that leave enough
 * bytes. The two Stream readers consume a fixed count with one Read and return a default when
 * fewer bytes arrive.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using NLog;

namespace Cyvavex.CAS.Common.Utilities
{
    public class Converter
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        public static ushort GetUShort(byte[] source, int offset)
        {
            // The swap is done on a short and cast back, which keeps all 16 bits: bytes {0x12,
            // 0x34} read as 0x1234 on any host.
            return (ushort)IPAddress.NetworkToHostOrder((short)BitConverter.ToUInt16(source, offset));
        }

        public static ushort GetUShort(byte[] source, int offset, ushort mask, ushort shift)
        {
            // Masks the field in place, then shifts it down. Example: word 0xABCD with mask 0x0F00
            // and shift 8 gives 0x0B.
            return (ushort)((Converter.GetUShort(source, offset) & (mask)) >> shift);
        }

        public static void SetUShort(byte[] destination, int offset, ushort value)
        {
            // Casting to short keeps the bit pattern, so values above 0x7FFF are written
            // unchanged.
            byte[] rg = BitConverter.GetBytes(IPAddress.HostToNetworkOrder((short)value));

            for (int i = 0; i < 2; i++)
            {
                destination[offset + i] = rg[i];
            }
        }

        public static void SetUShort(byte[] destination, int offset, ushort value, ushort mask, ushort shift)
        {
            // The field is cleared by subtracting its current bits, which are all set in reg, so
            // the subtraction only removes them. Example: reg 0xABCD, mask 0x0F00, shift 8, value
            // 5. The field reads 0x0B, and 0xABCD - 0x0B00 = 0xA0CD. ORing in 0x0500 & 0x0F00 then
            // gives 0xA5CD. Bits of value that fall outside the mask are dropped.
            ushort reg = GetUShort(destination, offset);
            ushort maskedRegister = GetUShort(destination, offset, mask, shift);

            // Clear the uShort first of any bits that we are wanting to fill in
            SetUShort(destination, offset, (ushort)(reg - (maskedRegister << shift)));

            // We need to AND the value to change with the mask first
            // Then Masks leaves places 1's for the bits we want to set
            byte [] rgValue = BitConverter.GetBytes(IPAddress.HostToNetworkOrder((short)(value << shift)));
            // Value and mask are converted to the same network byte order, so ANDing them byte by
            // byte matches ANDing the 16-bit words.
            byte [] rgMask = BitConverter.GetBytes(IPAddress.HostToNetworkOrder((short)mask));

            for (int i = 0; i < 2; i++)
            {
                destination[offset + i] |= (byte)(rgValue[i] & rgMask[i]);
            }
        }
        
        public static short GetShort(byte[] source, int offset)
        {
            // The same bytes as GetUShort, read as signed: {0xFF, 0xFE} gives -2.
            return (short)IPAddress.NetworkToHostOrder((short)BitConverter.ToUInt16(source, offset));
        }

        public static void SetShort(byte[] destination, int offset, short value)
        {
            byte[] reg = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(value));

            for (int i = 0; i < 2; i++)
            {
                destination[offset + i] = reg[i];
            }
        }
        
        public static uint GetUInt(byte[] source, int offset)
        {
            // Big-endian read: bytes {0x00, 0x00, 0x01, 0x02} give 0x00000102, which is 258.
            return (uint)IPAddress.NetworkToHostOrder((int)BitConverter.ToUInt32(source, offset));
        }

        public static void SetUInt(byte[] destination, int offset, uint value)
        {
            byte[] rg = BitConverter.GetBytes(IPAddress.HostToNetworkOrder((int)value));

            for (int i = 0; i < 4; i++)
            {
                destination[offset + i] = rg[i];
            }
        }

        public static int GetInt(byte[] source, int offset)
        {
            return IPAddress.NetworkToHostOrder((int)BitConverter.ToUInt32(source, offset));
        }

        public static int GetInt(Stream stream)
        {
            int retVal = 0;

            var data = new byte[4];

            // One Read call must return all 4 bytes; otherwise the result is 0, and the bytes that
            // were read are still consumed from the stream.
            if (stream.Read(data, 0, 4) == 4)
            {
                // Unlike the buffer overloads, this takes the bytes in host order with no
                // network-order swap.
                retVal = (int)BitConverter.ToUInt32(data, 0);
            }

            return retVal;
        }

        public static void SetInt(byte[] destination, int offset, int value)
        {
            byte[] rg = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(value));

            for (int i = 0; i < 4; i++)
            {
                destination[offset + i] = rg[i];
            }
        }

        public static IPAddress GetIPAddress(byte[] source, int offset)
        {
            IPAddress retVal;

            try
            {
                // IPAddress object ctor takes an IP in network order
                retVal = new IPAddress(BitConverter.ToUInt32(source, offset));
            }
            catch (ArgumentOutOfRangeException e)
            {
                Logger.Error(e.Message);
                // A null source or an offset outside the array is logged and yields 0.0.0.0.
                retVal = new IPAddress((long)0);
            }
            catch (ArgumentNullException e)
            {
                Logger.Error(e.Message);
                retVal = new IPAddress((long)0);
            }

            return retVal;
        }

        public static void SetIPAddress(byte[] destination, int offset, IPAddress value)
        {
            // Every address byte is copied, 4 for IPv4 and 16 for IPv6, so the destination needs
            // room for that many.
            byte[] rgAddress = value.GetAddressBytes();

            for (int i=0; i<rgAddress.Length; i++)
            {
                destination[offset + i] = rgAddress[i];
            }
        }

        public static uint IPAddressToNumber(IPAddress ipAddress)
        {
            byte[] addressBytes = ipAddress.GetAddressBytes();
            return ((uint)addressBytes[0] << 24) + ((uint)addressBytes[1] << 16) + ((uint)addressBytes[2] << 8) + ((uint)addressBytes[3]);
        }

        public static string GetString(byte[] source, int offset, int stringLength)
        {
            // Each byte becomes the char with the same code (0 to 255), and reading stops at the
            // first zero byte. The unused tail of ch stays '\0', which Replace strips. Example:
            // {0x41, 0x42, 0, 0x43} with length 4 gives "AB".
            var ch = new char[stringLength];

            for (int i = 0; i < stringLength; i++)
            {
                var c = (char)source[offset + i];

                if (c == 0x0000)
                {
                    break;
                }

                ch[i] = c;
            }

            return new string(ch).Replace("\0", "");
        }

        public static string GetString(Stream stream, int maxLength)
        {
            string retVal = "";

            var data = new byte[maxLength];

            // One Read call must return all maxLength bytes; otherwise an empty string comes back.
            if (stream.Read(data, 0, maxLength) == maxLength)
            {
                retVal = GetString(data, 0, maxLength);
            }

            return retVal;
        }

        public static void SetString(byte[] destination, int offset, string value, int stringLength)
        {
            // Always writes exactly stringLength bytes: characters past that length are dropped,
            // and a shorter value is zero-padded. Each char is cast to a byte, which keeps only
            // its low 8 bits.
            for (int i = 0; i < stringLength; i++)
            {
                if (i < value.Length)
                {
                    destination[offset + i] = (byte)value[i];
                }
                else
                {
                    destination[offset + i] = 0;
                }
            }
        }

        public static string GetSpacedString(byte[] source, int offset, int stringLength)
        {
            var ch = new char[stringLength];
            int chIndex = 0;

            // Characters sit in the odd bytes of the 2 * stringLength bytes after offset, and the
            // even bytes are skipped. Example: {0, 'H', 0, 'i', 0, 0} with length 3 gives "Hi".
            for (int i = 0; i < (2 * stringLength); i ++)
            {
                if ((i % 2) == 1)
                {
                    var c = (char)source[offset + i];

                    if (c == 0x0000)
                    {
                        break;
                    }

                    ch[chIndex++] = c;
                }
            }

            return new string(ch).Replace("\0", "");
        }

        public static void SetSpacedString(byte[] destination, int offset, string value, int stringLength)
        {
            int ch = 0;

            for (int i = 0; i < (2 * stringLength); i++)
            {
                // Characters go in the odd bytes after offset, the ones GetSpacedString reads. Even
                // bytes are left untouched.
                if ((i % 2) == 1)
                {
                    if (ch < value.Length)
                    {
                        destination[offset + i] = (byte)value[ch++];
                    }
                    else
                    {
                        destination[offset + i] = 0;
                    }
                }
            }
        }

        public static bool GetBoolean(byte[] source, int offset, ushort mask)
        {
            // Returns true if any bit of mask is set in the big-endian word, so a multi-bit mask
            // tests for any of its bits, not all of them.
            ushort value = (ushort)IPAddress.NetworkToHostOrder((short)BitConverter.ToUInt16(source, offset));

            return ((mask & value) != 0);
        }

        public static void SetBoolean(byte[] source, int offset, bool value, ushort mask)
        {
            ushort reg = (ushort)IPAddress.NetworkToHostOrder((short)BitConverter.ToUInt16(source, offset));

            if (value == true)
            {
                reg |= mask;
            }
            else
            {
                // Clears the mask bits; ANDing with 0xffff limits the complement to 16 bits.
                reg = (ushort)(reg & (0xffff & ~mask));
            }

            // GetBytes gives the host's byte order, and reversing it writes the word most
            // significant byte first on a little-endian host, which matches how it was read.
            byte[] rg = BitConverter.GetBytes(reg);
            Array.Reverse(rg);

            for (int i = 0; i < 2; i++)
            {
                source[offset + i] = rg[i];
            }
        }
    }
}
