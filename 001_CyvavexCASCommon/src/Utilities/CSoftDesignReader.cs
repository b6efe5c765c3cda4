/*
 * Reads three header fields from a saved design stream in a fixed order. First comes a 4-byte
 * version read at the current position, then the next 20 bytes as a zero-terminated string. After
 * a seek to an absolute offset, a 20-byte name is read. All of this happens in the constructor, so
 * the stream must be seekable and positioned at its start.
 */
using System;
using System.IO;
using System.Text;

namespace Cyvavex.CAS.Common.Utilities
{
    /// <summary>
    /// A class for parsing previously created CSoft designs.
    /// </summary>
    public class CSoftDesignReader
    {
        private const int LastSavedInCSoftVersionLength = 20;
        private const int ConsoleNameLength = 20;
        
        private const long ConsoleNamePosition = 11724100;        
        
        /// <summary>
        /// Gets or Sets the file version number
        /// </summary>
        public int FileVersion { get; set; }

        /// <summary>
        /// Gets or Sets the file last saved in CSoft version
        /// </summary>
        public string LastSavedInCSoftVersion { get; set; }

        /// <summary>
        /// Gets or Sets the file console name
        /// </summary>
        public string ConsoleName { get; set; }

        /// <summary>
        /// Constructor that extracts the CSoft design file details from the supplied filestream
        /// </summary>
        /// <param name="ms">Input Filestream</param>
        public CSoftDesignReader(Stream ms)
        {
            // The version is read in host byte order; a short read leaves it at 0 and the
            // following string empty.
            FileVersion = Converter.GetInt(ms);
            LastSavedInCSoftVersion = Converter.GetString(ms, LastSavedInCSoftVersionLength);

            // ConsoleName stays null unless the seek lands exactly at the position. If fewer than
            // 20 bytes follow that position, it becomes empty.
            if (ms.Seek(ConsoleNamePosition, SeekOrigin.Begin) == ConsoleNamePosition)
            {
                ConsoleName = Converter.GetString(ms, ConsoleNameLength);
            }
        }
    }
}
