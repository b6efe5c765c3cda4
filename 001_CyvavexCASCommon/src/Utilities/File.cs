/*
 * Computes SHA-256 digests of files, either by path or from an already open stream, and returns
 * the 32 raw digest bytes.
 */
using System.IO;
using System.Security.Cryptography;

namespace Cyvavex.CAS.Common.Utilities
{
	/// <summary>
	/// Summary description for File
	/// </summary>
	public class File
	{
        public static byte[] CalculateChecksum(string filePath)
        {
            // A missing path returns null instead of throwing, and the stream opened here is
            // closed after hashing.
            if (System.IO.File.Exists(filePath))
            {
                using (FileStream s = System.IO.File.OpenRead(filePath))
                {
                    return CalculateChecksum(s);
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Calculates the 256bit checksum for the given file.
        /// </summary>
        /// <param name="stream">The file stream to checksum. The file stream will not be closed.</param>
        /// <returns>The 256bit checksum.</returns>
		public static byte[] CalculateChecksum(Stream stream)
		{
			using (SHA256 sha = SHA256.Create())
			{                
                // Hashes from the stream's current position to its end and leaves the stream open
                // for the caller.
                return sha.ComputeHash(stream);
            }
		}
	}
}
