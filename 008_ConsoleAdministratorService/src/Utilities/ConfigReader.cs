using ConsoleAdministratorService.Configuration;
using NLog;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;

namespace ConsoleAdministratorService.Utilities
{
    public class ConfigReader
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private static readonly string _configPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Cyvavex Communications", "C-Soft", "Settings") + Path.DirectorySeparatorChar;
        private static readonly string _configFilename = @"ClientSettings.xml";
        private static readonly string _dpFileName = @"ClientPasswords.dat";
        private static readonly string _lastConfigPath = Path.Combine(_configPath, "ClientSettings.last.xml");
        private static readonly byte[] _entropy = Encoding.ASCII.GetBytes("ENTROPY_PLACEHOLDER");

        public static CSoftClientSettings ReadConfiguration(bool saveBackup = true)
        {
            var settingsPath = Path.Combine(_configPath, _configFilename);
            CSoftClientSettings config = null;

            // ClientSettings.xml
            if (File.Exists(settingsPath))
            {
                try
                {
                    Logger.Info("Reading ClientSettings.xml...");
                    config = ReadClientSettings(settingsPath);
                    Logger.Info("Completed config read");
                }
                catch (InvalidOperationException e)
                {
                    Logger.Error("Config read failure", e);
                }
                catch (IOException e)
                {
                    Logger.Error("Config read IO failure", e);
                }
            }
            else
            {
                Logger.Error("ClientSettings.xml does not exist.");
            }

            //Try to read from backup if there was an error reading from current ClientSettings.xml
            if (config == null && RestoreFromBackup())
            {
                Logger.Info("ClientSettings.last.xml copied to ClientSettings.xml");
                //backup already exists due to restore so no need to re-save
                saveBackup = false;

                try
                {
                    config = ReadClientSettings(settingsPath);
                    Logger.Info("Completed config read");
                }
                catch (InvalidOperationException e)
                {
                    Logger.Error("Config read IO failure", e);
                }
                catch (IOException e)
                {
                    Logger.Error("Config read IO failure", e);
                }
            }

            if (config == null)
            {
                //settings do not exist.
                //should not get here as if config* does not exist, should have AppLauncher write config*.
                Logger.Info("Generating default config");
                config = GenerateDefaultConfiguration();

                Logger.Info("Saving default config to ClientSettings.xml");
                XmlSerializer serializer = new XmlSerializer(typeof(CSoftClientSettings));
                FileStream stream = File.Create(settingsPath);
                serializer.Serialize(stream, config);
                stream.Close();
            }

            Logger.Info("Reading ClientPasswords...");
            ReadDataProtection(config);
            if (saveBackup) { SaveBackupConfiguration(); }


            return config;
        }


        private static CSoftClientSettings ReadClientSettings(string configFilePath)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(CSoftClientSettings));
            using (StreamReader reader = new StreamReader(configFilePath))
            {
                return (CSoftClientSettings)serializer.Deserialize(reader);
            }
        }

        private static void ReadDataProtection(CSoftClientSettings config)
        {
            config.LaunchSettings.Password = "admin";
            config.TsmConnectionSettings.Password = "admin";
            string passwordFilePath = Path.Combine(_configPath, _dpFileName);
            if (File.Exists(passwordFilePath))
            {
                FileStream instream = new FileStream(passwordFilePath, FileMode.Open);
                bool DeleteFile = false;
                try
                {
                    byte[] decryptedBuffer = DecryptDataFromStream(_entropy, DataProtectionScope.LocalMachine, instream);
                    XmlSerializer serializer = new XmlSerializer(typeof(ProtectedDataPasswords));
                    MemoryStream memstream = new MemoryStream(decryptedBuffer);
                    ProtectedDataPasswords readConfigPasswords = (ProtectedDataPasswords)serializer.Deserialize(memstream);
                    memstream.Close();
                    instream.Close();

                    config.LaunchSettings.Password = readConfigPasswords.LaunchSettingsPassword;
                    config.TsmConnectionSettings.Password = readConfigPasswords.TsmConnectionSettingsPassword;

                    Logger.Info("Completed password read");
                }
                catch (CryptographicException e)
                {
                    Logger.Error("Error Reading " + _dpFileName + ".  Using defaults and deleting exiting file. Exception:" + e.Message);
                    DeleteFile = true;
                }
                catch (InvalidOperationException e)
                {
                    Logger.Error("ClientPasswords read failure", e);
                    DeleteFile = true;
                }
                catch (IOException e)
                {
                    Logger.Error("ClientPasswords read IO failure", e);
                    DeleteFile = true;
                }
                catch (ArgumentNullException e)
                {
                    Logger.Error("ClientPasswords is null", e);
                    DeleteFile = true;
                }
                catch (ArgumentException e)
                {
                    Logger.Error("ClientPasswords invalid length null", e);
                    DeleteFile = true;
                }
                finally
                {
                    instream.Close();
                }
                if (DeleteFile)
                {
                    File.Delete(passwordFilePath);
                }
            }
            else
            {
                Logger.Error("ClientPasswords does not exist. Using defaults.");
            }
        }

        internal static void ReadCrossmuteFileData(DefaultDirectorySettings defaultDirectorySettings)
        {
            if (!ConfigWriter.ValidateCrossmutesPath(defaultDirectorySettings.CrossmutePath)) { return; }
            try
            {
                defaultDirectorySettings.CrossmuteFileContents = File.ReadAllText(defaultDirectorySettings.CrossmutePath);
            }
            catch (IOException e)
            {
                Logger.Error(e.Message);
                Logger.Error("Unable to read crossmutes. Path=" + defaultDirectorySettings.CrossmutePath);
            }

        }

        public static void RereadConfiguration(ref CSoftClientSettings settings)
        {
            CSoftClientSettings clientSettings = ConfigReader.ReadConfiguration(saveBackup: false) ?? new CSoftClientSettings();
            clientSettings.CopyValidParameters(settings, false);
            settings = clientSettings;
        }

        private static byte[] DecryptDataFromStream(Byte[] Entropy, DataProtectionScope Scope, Stream S)
        {
            byte[] bufferLength = new byte[4];
            S.Read(bufferLength, 0, 4);
            int length = BitConverter.ToInt32(bufferLength, 0);
            if (S == null)
                throw new ArgumentNullException("S");
            if (length <= 0)
                throw new ArgumentException("Length");
            if (Entropy == null)
                throw new ArgumentNullException("Entropy");
            if (Entropy.Length <= 0)
                throw new ArgumentException("Entropy");
            byte[] inBuffer = new byte[length];
            byte[] outBuffer = new byte[0];
            // Read the encoded data from the stream and decrypt it.
            if (S.CanRead)
            {
                S.Read(inBuffer, 0, length);
                outBuffer = ProtectedData.Unprotect(inBuffer, Entropy, Scope);
            }
            else
            {
                Logger.Error("Could not read the stream.");
            }
            return outBuffer;
        }

        private static bool RestoreFromBackup()
        {
            FileInfo backup = new FileInfo(_lastConfigPath);
            if (!backup.Exists)
            {
                Logger.Error("Restore failed. ClientSettings.last.xml does not exist.");
                return false;
            }

            if (backup.Length == 0)
            {
                Logger.Info("Restore failed. ClientSettings.last.xml length=0.");
                return false;
            }

            string dest = Path.Combine(_configPath, _configFilename);
            File.Copy(_lastConfigPath, dest, overwrite: true);
            return true;
        }

        private static void SaveBackupConfiguration()
        {
            Logger.Info("Saving ClientSettings.xml to ClientSettings.xml.last...");
            string source = Path.Combine(_configPath, _configFilename);
            FileInfo activeConfig = new FileInfo(source);
            if (!activeConfig.Exists)
            {
                Logger.Info("Backup failed. Source does not exist.");
                return;
            }

            if (activeConfig.Length == 0)
            {
                Logger.Info("Backup failed. Source file length=0.");
                return;
            }

            File.Copy(source, _lastConfigPath, overwrite: true);
            Logger.Info("Backup complete.");
        }

        private static CSoftClientSettings GenerateDefaultConfiguration()
        {
            var settings = new CSoftClientSettings();

            return settings;
        }
    }
}
