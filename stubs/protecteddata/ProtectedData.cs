/*
 * Stand-in for the Windows data protection API (System.Security.Cryptography.ProtectedData),
 * which exists on Windows only. Built into the service in place of the package on other systems.
 * It encrypts with AES under a key derived from this machine's id (/etc/machine-id), the scope
 * and the caller's entropy, so data protected on one machine does not open on another.
 */
using System.IO;
using System.Text;

namespace System.Security.Cryptography
{
    public enum DataProtectionScope
    {
        CurrentUser,
        LocalMachine
    }

    public static class ProtectedData
    {
        public static byte[] Protect(byte[] userData, byte[] optionalEntropy, DataProtectionScope scope)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = DeriveKey(optionalEntropy, scope);
                aes.GenerateIV();
                var cipher = aes.EncryptCbc(userData, aes.IV);
                var result = new byte[aes.IV.Length + cipher.Length];
                aes.IV.CopyTo(result, 0);
                cipher.CopyTo(result, aes.IV.Length);
                return result;
            }
        }

        public static byte[] Unprotect(byte[] encryptedData, byte[] optionalEntropy, DataProtectionScope scope)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = DeriveKey(optionalEntropy, scope);
                var iv = encryptedData.AsSpan(0, 16).ToArray();
                return aes.DecryptCbc(encryptedData.AsSpan(16), iv);
            }
        }

        private static byte[] DeriveKey(byte[] entropy, DataProtectionScope scope)
        {
            var machine = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName;
            var owner = scope == DataProtectionScope.CurrentUser ? Environment.UserName : "";
            return Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(machine + "|" + owner), entropy ?? Array.Empty<byte>(), 10000, HashAlgorithmName.SHA256, 32);
        }
    }
}
