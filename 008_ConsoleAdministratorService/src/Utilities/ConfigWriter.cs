using ConsoleAdministratorService.Configuration;
using NLog;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;

namespace ConsoleAdministratorService.Utilities
{
    public class ConfigWriter
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        private static readonly string _configPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Cyvavex Communications", "C-Soft", "Settings") + Path.DirectorySeparatorChar;
        private static readonly string _configFilename = @"ClientSettings.xml";
        private static readonly string _dpFileName = @"ClientPasswords.dat";
        private static readonly byte[] _entropy = Encoding.ASCII.GetBytes("ENTROPY_PLACEHOLDER");

        public static void WriteConfiguration(CSoftClientSettings config, bool overrideDefaultDesign = false)
        {
            WriteDataProtection(config);

            WriteCrossmuteFileData(config.DefaultDirectorySettings.CrossmutePath, config.DefaultDirectorySettings.CrossmuteFileContents);

            CSoftClientSettings clientSettings = ConfigReader.ReadConfiguration(saveBackup: true) ?? new CSoftClientSettings();

            clientSettings.CopyValidParameters(config, overrideDefaultDesign);

            clientSettings.TsmConnectionSettings.Password = null;
            clientSettings.LaunchSettings.Password = null;

            XmlSerializer serializer = new XmlSerializer(typeof(CSoftClientSettings));
            FileStream stream = File.Create(_configPath + _configFilename);
            Logger.Info("Writing XML config to file");
            serializer.Serialize(stream, clientSettings);
            stream.Close();

            Logger.Info("Entire config written");
        }

        public static void WriteDataProtection(CSoftClientSettings config)
        {
            var configPasswords = new ProtectedDataPasswords
            {
                LaunchSettingsPassword = config.LaunchSettings.Password,
                TsmConnectionSettingsPassword = config.TsmConnectionSettings.Password
            };

            FileStream outstream = File.Create(_configPath + _dpFileName);
            MemoryStream memstream = new MemoryStream();
            XmlSerializer serializer = new XmlSerializer(typeof(ProtectedDataPasswords));
            serializer.Serialize(memstream, configPasswords);
            byte[] memoryStreamBuffer = memstream.GetBuffer();
            memstream.Close();

            Logger.Info("Encrypting passwords and writing to disk");
            int bytesWritten = EncryptDataToStream(memoryStreamBuffer, _entropy, DataProtectionScope.LocalMachine, outstream);
            Logger.Info("Wrote {0} encrypted bytes", bytesWritten);
            outstream.Close();
        }

        /// <summary>EncryptDataToStream Summary: Encrypt the given buffer(Write) via ProtectedData API, and finally store the encrypted buffer to the given stream using 4 bytes for length prefix</summary>
        /// <param name="Buffer">The 8 bit unsigned integer array to encrypt</param>
        /// <param name="Entropy">The 8 bit unsigned integer array to be used as additional entropy when protecting the data.</param>
        /// <param name="Scope">One of the enumeration values that specifies the scope of encryption.</param>
        /// <param name="S">The Stream to write the encrypted buffer to.</param>
        /// <returns>Number of bytes written.</returns>
        public static Int32 EncryptDataToStream(Byte[] Buffer, Byte[] Entropy, DataProtectionScope Scope, Stream S)
        {
            if (Buffer == null)
                throw new ArgumentNullException("Buffer");
            if (Buffer.Length <= 0)
                throw new ArgumentException("Buffer");
            if (Entropy == null)
                throw new ArgumentNullException("Entropy");
            if (Entropy.Length <= 0)
                throw new ArgumentException("Entropy");
            if (S == null)
                throw new ArgumentNullException("S");

            int length = 0;

            // Encrypt the data in memory
            byte[] encryptedBuffer = ProtectedData.Protect(Buffer, Entropy, Scope);

            // Write the encrypted data to a stream
            if (S.CanWrite && encryptedBuffer != null)
            {
                Byte[] bufferLength = BitConverter.GetBytes(encryptedBuffer.Length);

                S.Write(bufferLength, 0, 4);
                S.Write(encryptedBuffer, 0, encryptedBuffer.Length);

                length = encryptedBuffer.Length;
            }
            return length;
        }

        public static void WriteCrossmuteFileData(string filePath, string crossmuteData)
        {
            if (string.IsNullOrEmpty(crossmuteData)) { return; }
            if (!ValidateCrossmutesPath(filePath)) { return; }

            try
            {
                File.WriteAllText(filePath, crossmuteData);
            }
            catch (IOException e)
            {
                Logger.Error(e.Message);
                Logger.Info("Not updating crossmute file: IOException. FilePath=" + filePath);
            }
        }

        /// <summary>Validates the given string is a path to a text file that is a valid non system path.</summary>
        /// <param name="path">The path.</param>
        /// <returns>true if valid false if not.</returns>
        public static bool ValidateCrossmutesPath(string path)
        {
            if (string.IsNullOrEmpty(path)) { return false; }

            if (Path.GetExtension(path) != ".txt")
            {
                Logger.Info("Not reading/writing crossmutes: Invalid extension. FilePath=" + path);
                return false;
            }

            FileInfo file = new FileInfo(path);
            if (!file.Directory.Exists)
            {
                Logger.Info("Not reading/writing crossmutes: Invalid directory. FilePath=" + path);
                return false;
            }

            string fileDir = file.Directory.ToString().ToLower();

            if (fileDir.Contains(Environment.GetFolderPath(Environment.SpecialFolder.Windows).ToLower()) ||
                fileDir.Contains(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles).ToLower()) ||
                fileDir.Contains(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86).ToLower()) ||
                fileDir.Contains(Environment.GetFolderPath(Environment.SpecialFolder.System).ToLower()))
            {
                Logger.Info("Not reading/writing crossmutes file: Invalid path. FilePath=" + path);
                return false;
            }

            return true;
        }

    }
}
