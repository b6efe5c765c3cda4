/*
 * Computes a table-driven CRC-32 over byte arrays with polynomial 0x04C11DB7, shifting bits out
 * from the most significant end. The register starts at 0 and no final XOR is applied unless a
 * caller passes a seed. The constructor builds a 256-entry table once per instance. Each
 * GenerateChecksum overload then consumes one byte per step: it XORs the register's top byte with
 * the input byte and uses the result as the table index. The seeded overload lets data be fed in
 * chunks by passing the previous result back in.
 */
namespace Cyvavex.CAS.Common.Utilities
{
    /// <summary>
    /// Defines the class object that manages checksum generation
    /// </summary>
    public class ChecksumGenerator
    {
        /// <summary>
        /// Entry n holds the register value produced by running byte n through eight steps of
        /// polynomial division.
        /// </summary>
        private uint[] crcTable;
        private const uint polynomial = 0x04c11db7; //CRC32 polynomial
        /// <summary>
        /// One entry per possible byte value, 256 in all.
        /// </summary>
        private const int crcTableSize = (1 << 8);

        /// <summary>
        /// Defines the constructor of the class, which is only responsible for calling the method containing the generation code.
        /// </summary>
        public ChecksumGenerator()
        {
            GenerateCRCTable();
        }

        /// <summary>
        /// Generates the checksum table (only once).
        /// </summary>
        private void GenerateCRCTable()
        {
            crcTable = new uint[crcTableSize];
            uint register;

            for (uint i = 0; i < crcTableSize; i++)
            {
                // The byte is placed in the top 8 bits so that the eight steps below consume it
                // most significant bit first.
                register = i << 24;

                for (int j = 0; j < 8; j++)
                {
                    // When the top bit is set, shifting it out and XORing in the polynomial
                    // performs one division step modulo 2. Example: for i = 1 the register is
                    // 0x01000000, reaches 0x80000000 after seven shifts, and the eighth shift
                    // gives 0 ^ 0x04C11DB7, so crcTable[1] is 0x04C11DB7.
                    if ((register & 0x80000000) > 0)
                    {
                        register = (register << 1) ^ polynomial;
                    }
                    else
                    {
                        register = register << 1;
                    }
                }
                crcTable[i] = register;
            }
        }

        /// <summary>
        /// Performs a checksum on the passed in data.
        /// </summary>
        /// <param name="data">Data to perform the checksum over</param>
        /// <param name="dataLength">Length of the passed in data.</param>
        /// <returns>Uint containing the checksum.</returns>
        public uint GenerateChecksum(byte [] data, uint dataLength)
        {
            int offset = 0;
            uint i;
            uint register = 0;            

            // dataLength may be less than data.Length, in which case only a prefix is checksummed;
            // a larger value throws IndexOutOfRangeException. A length of 0 returns 0.
            for (int length = 0; length < dataLength; length++)
            {
                // The register's top byte XOR the next data byte selects the table entry, and the
                // register is then shifted left one byte with that entry folded in. Example: from
                // register 0 with data {0x01}, i is 1 and the result is crcTable[1], 0x04C11DB7.
                i = ((register >> 24) ^ data[offset++]) & 0xff;
                register = (register<<8)  ^ crcTable[i];
            }            

            return (register);
        }

        /// <summary>
        /// Performs a checksum on the passed in data.
        /// </summary>
        /// <param name="data">Data to perform the checksum over</param>
        /// <param name="dataLength">Length of the passed in data.</param>
        /// <param name="ongoingAccumulator">The initialisation of the register.</param>
        /// <returns>Uint containing the checksum.</returns>
        public uint GenerateChecksum(byte [] data, uint dataLength, uint ongoingAccumulator)
        {
            int offset = 0;
            uint i;
            // Because the register carries all state, checksumming A, then B seeded with A's
            // result, gives the same value as checksumming A followed by B in one call.
            uint register = ongoingAccumulator;
            for (int length = 0; length < dataLength; length++)
            {
                i = ((register >> 24) ^ data[offset++]) & 0xff;
                register = (register<<8)  ^ crcTable[i];
            }            

            return (register);
        }

        /// <summary>
        /// Performs a checksum on the passed in data.
        /// </summary>
        /// <param name="data">Data to perform the checksum over</param>
        /// <returns>Uint containing the checksum.</returns>
        public uint GenerateChecksum(byte [] data)
        {
            // Covers the whole array; a null array throws NullReferenceException at data.Length.
            return (GenerateChecksum(data, (uint)data.Length));
        }
    }
}
