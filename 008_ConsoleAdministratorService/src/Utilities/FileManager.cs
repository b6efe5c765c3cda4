/*
 * Wraps one file path and offers existence checks, deletion, shared reading, streamed writing, and
 * validation of size and checksum. Streamed writing is a three-step sequence that must run in
 * order: BeginStreamWrite creates the stream field, then WriteDataToStream and CloseStream use it.
 * Calling either of the last two first dereferences a null stream. The public parameterless
 * constructor leaves the path null, so every file operation needs an instance built through the
 * protected constructor. Checksums are compared as uppercase hex strings with no separators.
 */
using NLog;
using System;
using System.IO;
using ConsoleAdministratorService.Configuration;


namespace ConsoleAdministratorService.Utilities
{
    public class FileManager
    {
        protected FileStream _fileStream;
        protected readonly string _fullPath;
        protected static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public FileManager()
        {
        }

        protected FileManager(string filePath)
        {
            _fullPath = filePath;
        }

        internal string FileName => _fullPath;

        internal bool FileExists()
        {
            return File.Exists(_fullPath);
        }

        internal void Delete()
        {
            File.Delete(_fullPath);
        }

        public FileStream OpenReadStream()
        {
            // FileShare.ReadWrite lets this read handle open even while another handle, such as
            // the write stream below, still has the file open for writing.
            return File.Open(_fullPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite) as FileStream;
        }

        public void BeginStreamWrite()
        {
            // FileMode.Create truncates an existing file, so any earlier content at the path is
            // discarded when writing begins.
            _fileStream = new FileStream(_fullPath, FileMode.Create);
        }

        public void WriteDataToStream(System.Collections.Generic.List<byte> data)
        {
            _fileStream.Write(data.ToArray(), 0, data.Count);
        }

        public void CloseStream()
        {
            _fileStream.Close();
        }

        public bool ValidateChecksum(long length, string checksum)
        {
            using (FileStream fs = File.OpenRead(_fullPath))
            {
                // A length mismatch returns false before the file is hashed, which avoids reading
                // the whole file.
                if (fs.Length != length)
                {
                    return false;
                }

                byte[] hash = Cyvavex.CAS.Common.Utilities.File.CalculateChecksum(fs);

                // The hash bytes are formatted as hex pairs with the dashes removed, for example
                // {0x0A, 0xFF} becomes "0A-FF" and then "0AFF". The != comparison is ordinal and
                // case-sensitive, so an expected value of "0aff" would fail.
                if (checksum != BitConverter.ToString(hash).Replace("-", string.Empty).ToUpperInvariant())
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Same check as the overload above, but without the size test first.
        /// </summary>
        public bool ValidateChecksum(string checksum)
        {
            using (FileStream fs = File.OpenRead(_fullPath))
            {
                byte[] hash = Cyvavex.CAS.Common.Utilities.File.CalculateChecksum(fs);

                if (checksum != BitConverter.ToString(hash).Replace("-", string.Empty).ToUpperInvariant())
                {
                    return false;
                }
            }
            return true;
        }

        protected static long CalculateCRC32(Stream stream)
        {
            var crc32 = new ICSharpCode.SharpZipLib.Checksum.Crc32();
            byte[] buffer = new byte[4096];
            // Reads 4096-byte chunks from the stream's current position until Read returns 0. Only
            // the numRead bytes actually filled are fed to the CRC, so a short final chunk does
            // not add stale buffer bytes.
            int numRead = stream.Read(buffer, 0, buffer.Length);

            while (numRead > 0)
            {
                crc32.Update(new ArraySegment<byte>(buffer, 0, numRead));
                numRead = stream.Read(buffer, 0, buffer.Length);
            }

            return crc32.Value;
        }
    }
}
