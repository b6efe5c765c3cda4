/*
 * Turns the client settings, the adapter list, the audio settings, the license settings and a
 * serial number into one PositionConfigurationModel and serializes it to XML bytes. Deserialize
 * turns such bytes back into a model. ReadCrossmuteFileData runs on the directory settings before
 * the model is built, so any values it sets there appear in the output. Credentials from the
 * launch and TSM settings are copied into the XML exactly as stored.
 */
using ConsoleAdministratorService.Configuration;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Cyvavex.CAS.Common.Messages.Tsm.Model;
using Cyvavex.CAS.Common.Network;
using NetworkSettings = Cyvavex.CAS.Common.Network.NetworkSettings;
using Cyvavex.CAS.Common.Utilities.Definitions;

namespace ConsoleAdministratorService.Utilities
{
    internal static class TSMConfigurationBuilder
    {
        /// <summary>
        /// audioSettings may be null, in which case every audio field is null. config, its nested
        /// settings objects, and license are dereferenced directly, so passing null for any of them
        /// throws a NullReferenceException.
        /// </summary>
        internal static byte[] GenerateConfiguration(CSoftClientSettings config, List<Cyvavex.CAS.Common.Network.AdapterInterface> networkAdapters, AudioSettings audioSettings, LicenseSettings license, string serialNumber)
        {
            ConfigReader.ReadCrossmuteFileData(config.DefaultDirectorySettings);
            // Supplies the CSoftVersion, CSoftChecksum and CSoftServiceVersion values at the end
            // of the model.
            ClientMetadata metaData = new ClientMetadata(config);
            
            // The cast to FailoverBehaviorSetting does no range check; the stored numeric value is
            // carried over as is.
            return Serialize(new PositionConfigurationModel
            {
                CMS = new CMSConnectionConfigurationModel
                {
                    ConnectToCMS = config.CmsConnectionSettings.ConnectToCMS,
                    ConnectionIP = config.CmsConnectionSettings.ConnectionIP,
                    AtlasPort = config.CmsConnectionSettings.AtlasPort
                },
                Directory = new DirectoryConfigurationModel
                {
                    AudioRecordingDirectory = config.DefaultDirectorySettings.AudioRecordingDirectory,
                    ImageDirectory = config.DefaultDirectorySettings.ImageDirectory,
                    SoundsDirectory = config.DefaultDirectorySettings.SoundsDirectory,
                    GpsDirectory = config.DefaultDirectorySettings.GpsDirectory,
                    CrossmutePath = config.DefaultDirectorySettings.CrossmutePath,
                    CrossmuteFileContents = config.DefaultDirectorySettings.CrossmuteFileContents
                },
                Hardware = new HardwareConfigurationModel
                {
                    NetworkSettings = new NetworkSettings
                    {
                        AdapterInterfaces = networkAdapters,
                        PositionName = config.HardwareSettings.NetworkSettings.PositionName,
                        PrimaryAdapterName = config.HardwareSettings.NetworkSettings.PrimaryAdapterName,
                    },
                    LaunchConsoleAdministratorServiceGUIKeyComboEnabled = config.HardwareSettings.LaunchConsoleAdministratorServiceGUIKeyComboEnabled,
                    SpeakerLevel = audioSettings?.SpeakerLevel,
                    MicrophoneLevel = audioSettings?.MicrophoneLevel,
                    GooseneckOptimalDistance = audioSettings?.GooseneckOptimalDistance,
                    GooseneckEnvironment = audioSettings?.GooseneckEnvironment,
                    GooseneckCompression = audioSettings?.GooseneckCompression,
                    HandsetSpeakerLevel = audioSettings?.HandsetSpeakerLevel,
                    HandsetMicrophoneLevel = audioSettings?.HandsetMicrophoneLevel,
                    HandsetOptimalDistance = audioSettings?.HandsetOptimalDistance,
                    HandsetEnvironment = audioSettings?.HandsetEnvironment,
                    HandsetCompression = audioSettings?.HandsetCompression
                },
                Launch = new LauncherConfigurationModel
                {
                    CMSLaunchSettings = new LauncherConfigurationModel.CMSLauncherSettings
                    {
                        Enabled = config.LaunchSettings.UseCMSDesignManagement,
                        Login = config.LaunchSettings.LoginBehavior,
                        AutoLogin = new LauncherConfigurationModel.CMSLauncherSettings.AutoLoginSettings
                        {
                            Username = config.LaunchSettings.Username,
                            Password = config.LaunchSettings.Password
                        },
                        FailoverBehavior = (FailoverBehaviorSetting)config.LaunchSettings.FailOverBehaviorSetting
                    },
                    ShowLocalDesigns = config.LaunchSettings.ShowLocalDesigns,
                    DefaultFile = config.LaunchSettings.DefaultFile,
                    ExecutablePath = config.LaunchSettings.ExecutablePath,
                    LastLaunchedFile = config.LaunchSettings.LastLaunchedFile,
                    LastWrittenDesignArchive = config.LaunchSettings.LastWrittenDesignArchive
                },
                TSM = new TSMConfigurationModel
                {
                    PingMcastIP = config.TsmConnectionSettings.PingMcastIP,
                    PingPort = config.TsmConnectionSettings.PingPort,
                    ConfigurationPort = config.TsmConnectionSettings.TcpPort,
                    PingResponseTTL = config.TsmConnectionSettings.PingResponseTTL,
                    Username = config.TsmConnectionSettings.Username,
                    Password = config.TsmConnectionSettings.Password
                },
                Licensing = new LicenseConfigurationModel
                {
                    AllowLicenseOperations = license.AllowLicenseOperations,
                    Product = license.Product
                },
                CSoftVersion = metaData.CSoftVersion,
                CSoftChecksum = metaData.CSoftChecksum,
                CSoftServiceVersion = metaData.CSoftServiceVersion,
                SerialNumber = serialNumber
            });
        }

        /// <summary>
        /// The model is serialized into memory, and ToArray copies out only the bytes that were
        /// written.
        /// </summary>
        private static byte[] Serialize(PositionConfigurationModel csoftSettings)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                // For this constructor overload, the framework caches the generated serializer, so
                // building a new one on each call does not regenerate it.
                XmlSerializer serializer = new XmlSerializer(typeof(PositionConfigurationModel));
                serializer.Serialize(stream, csoftSettings);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Expects bytes like those produced by Serialize. Malformed XML, or XML with a different
        /// root, makes XmlSerializer throw InvalidOperationException.
        /// </summary>
        public static PositionConfigurationModel Deserialize(byte[] xmlBuffer)
        {
            using (MemoryStream stream = new MemoryStream(xmlBuffer))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(PositionConfigurationModel));
                return (PositionConfigurationModel) serializer.Deserialize(stream);
            }
        }

    }
}
