using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using ConsoleAdministratorService.Utilities;
using Cyvavex.CAS.Common.Messages.Client;
using Cyvavex.CAS.Common.Messages.Common;
using Cyvavex.CAS.Common.Messages.ProductionUtility;
using Cyvavex.CAS.Common.Messages.Tsm;
using Cyvavex.CAS.Common.Messages.Tsm.Model;
using Cyvavex.CAS.Common.Utilities;
using Cyvavex.CAS.Common.Utilities.Definitions;
using Xunit;

namespace ConsoleAdministratorService.Tests
{
    /// <summary>The system manager's side: detection ping and the TLS configuration port.</summary>
    [Collection("Service")]
    public class TsmServiceTests
    {
        private readonly Configuration.CSoftClientSettings _settings = ConfigReader.ReadConfiguration(false);

        [DllImport("TiproHidApi.dll")]
        private static extern int HIDBF07GetMicrophoneLevel(out int level, int device);

        [DllImport("TiproHidApi.dll")]
        private static extern int HIDBF07GetHandsetSpeakerLevel(out int level);

        private string Username => _settings.TsmConnectionSettings.Username;

        private string Password => _settings.TsmConnectionSettings.Password;

        private SslStream Connect()
        {
            var address = NetworkInterfaceUtility.GetBindInterfaceIP(_settings.HardwareSettings.NetworkSettings.PrimaryAdapterName);
            var client = new TcpClient();
            client.Connect(address, _settings.TsmConnectionSettings.TcpPort);
            var stream = new SslStream(client.GetStream(), false, (s, c, ch, e) => true);
            stream.AuthenticateAsClient("ConsoleAdministratorCert");
            stream.ReadTimeout = 15000;
            return stream;
        }

        private static byte[] Read(SslStream stream, int length)
        {
            var data = new byte[length];
            for (int read = 0; read < length;)
                read += stream.Read(data, read, length - read);
            return data;
        }

        private static T Request<T>(SslStream stream, MessageBase request) where T : MessageBase
        {
            using (var memory = new MemoryStream())
            {
                new Message(request).Serialize(memory);
                stream.Write(memory.ToArray());
            }
            var received = new MemoryStream();
            var buffer = new byte[65536];
            while (true)
            {
                int read = stream.Read(buffer, 0, buffer.Length);
                Assert.True(read > 0, "connection closed");
                received.Write(buffer, 0, read);
                var data = received.ToArray();
                var text = data.AsSpan(0, Array.FindLastIndex(data, b => b != 0) + 1).ToArray();
                // a long reply comes in many reads: parse once one ends a message
                if (Encoding.UTF8.GetString(text).TrimEnd().EndsWith("</Message>") && Message.Deserialize(text).OfType<T>().FirstOrDefault() is T reply)
                    return reply;
            }
        }

        private byte[] DeviceRequest(TsmDeviceRequest.CommandOptions command, string password)
        {
            var credentials = new byte[Username.Length + password.Length + 1];
            Converter.SetString(credentials, 0, Username + ":" + password, credentials.Length);
            var request = new byte[TsmDeviceRequest.Length];
            request[0] = 11;
            request[1] = (byte)command;
            Converter.SetUInt(request, 2, new ChecksumGenerator().GenerateChecksum(credentials, (uint)credentials.Length));
            return request;
        }

        [Fact]
        public void DetectionPingIsAnsweredWithTheConfigurationPort()
        {
            using (var udp = new UdpClient())
            {
                udp.Client.ReceiveTimeout = 10000;
                var ping = Encoding.ASCII.GetBytes("qSystemManager");
                udp.Send(ping, ping.Length, new IPEndPoint(IPAddress.Loopback, _settings.TsmConnectionSettings.PingPort));
                var from = new IPEndPoint(IPAddress.Any, 0);

                var answer = udp.Receive(ref from);

                Assert.Equal(_settings.TsmConnectionSettings.TcpPort, Converter.GetUShort(answer, 45));
            }
        }

        [Fact]
        public void ReadConfigurationSendsTheConfiguration()
        {
            using (var stream = Connect())
            {
                var configuration = ReadConfiguration(stream);

                Assert.Equal("127.0.0.1", configuration.CMS.ConnectionIP);
            }
        }

        private PositionConfigurationModel ReadConfiguration(SslStream stream)
        {
            stream.Write(DeviceRequest(TsmDeviceRequest.CommandOptions.ReadConfiguration, Password));
            var header = Read(stream, 5);
            Assert.Equal((byte)TsmConfigurationMessage.ErrorCode.Success, header[0]);
            return TSMConfigurationBuilder.Deserialize(Read(stream, (int)Converter.GetUInt(header, 1)));
        }

        /// <summary>Writes the configuration and returns it as read back once the service has saved it.</summary>
        private PositionConfigurationModel WriteConfiguration(SslStream stream, PositionConfigurationModel configuration)
        {
            byte[] data;
            using (var memory = new MemoryStream())
            {
                new System.Xml.Serialization.XmlSerializer(configuration.GetType()).Serialize(memory, configuration);
                data = memory.ToArray();
            }
            var header = new byte[5];
            Converter.SetUInt(header, 1, (uint)data.Length);

            stream.Write(DeviceRequest(TsmDeviceRequest.CommandOptions.WriteConfiguration, Password));
            Assert.Equal((byte)TsmConfigurationMessage.ErrorCode.Success, Read(stream, 5)[0]);
            stream.Write(header);
            System.Threading.Thread.Sleep(200);
            // a configuration may come in several reads
            stream.Write(data, 0, data.Length / 2);
            System.Threading.Thread.Sleep(200);
            stream.Write(data, data.Length / 2, data.Length - data.Length / 2);

            Assert.Equal((byte)TsmConfigurationMessage.ErrorCode.Success, Read(stream, 5)[0]);
            // the reply goes out before the settings are saved; the connection's next reply comes after
            return ReadConfiguration(stream);
        }

        [Fact]
        public void WrittenConfigurationIsApplied()
        {
            using (var stream = Connect())
            {
                var configuration = ReadConfiguration(stream);
                configuration.Directory.ImageDirectory = Path.Combine(Path.GetTempPath(), "images-" + Guid.NewGuid());

                var read = WriteConfiguration(stream, configuration);

                Assert.Equal(configuration.Directory.ImageDirectory, read.Directory.ImageDirectory);
                Assert.Equal(configuration.Directory.ImageDirectory, ConfigReader.ReadConfiguration(false).DefaultDirectorySettings.ImageDirectory);
            }
        }

        [Fact]
        public void WrittenAudioLevelsAreSetOnTheDevice()
        {
            using (var stream = Connect())
            {
                var configuration = ReadConfiguration(stream);
                HIDBF07GetMicrophoneLevel(out int microphone, 0);
                HIDBF07GetHandsetSpeakerLevel(out int speaker);
                Assert.Equal(microphone, configuration.Hardware.MicrophoneLevel);
                Assert.Equal(speaker, configuration.Hardware.HandsetSpeakerLevel);
                configuration.Hardware.MicrophoneLevel = microphone == 0x15 ? 0x16 : 0x15;
                configuration.Hardware.HandsetSpeakerLevel = speaker == 0x05 ? 0x06 : 0x05;

                WriteConfiguration(stream, configuration);

                HIDBF07GetMicrophoneLevel(out microphone, 0);
                HIDBF07GetHandsetSpeakerLevel(out speaker);
                Assert.Equal(configuration.Hardware.MicrophoneLevel, microphone);
                Assert.Equal(configuration.Hardware.HandsetSpeakerLevel, speaker);
            }
        }

        [Fact]
        public void ConfigurationRequestWithAWrongPasswordIsRefused()
        {
            using (var stream = Connect())
            {
                stream.Write(DeviceRequest(TsmDeviceRequest.CommandOptions.ReadConfiguration, Password + "x"));

                Assert.Equal((byte)TsmConfigurationMessage.ErrorCode.InvalidCredentials, Read(stream, 5)[0]);
            }
        }

        [Fact]
        public void ProductionInformationCarriesTheSerialNumber()
        {
            using (var stream = Connect())
            {
                var response = Request<ProductionInformationResponse>(stream, new ProductionInformationRequest(Username, Password));

                Assert.Equal("", response.ErrorText);
                Assert.False(string.IsNullOrEmpty(response.SerialNumber));
            }
        }

        [Fact]
        public void DesignReadWriteAndRemoteInstallationAreRefusedWithoutALicence()
        {
            using (var stream = Connect())
            {
                var read = Request<ReadDesignResponse>(stream, new ReadDesignRequest(Username, Password, "Main.tda"));
                var write = Request<WriteDesignResponse>(stream, new WriteDesignRequest(Username, Password, "Main.tda", 4,
                    "", false, CsoftRestartBehavior.Restart));
                var install = Request<RemoteInstallationResponse>(stream, new RemoteInstallationRequest(Username, Password,
                    "Setup.exe", 4, "", "2.0", CsoftRestartBehavior.Restart));

                Assert.Equal(TsmTdaStatus.Unsupported, read.ErrorCode);
                Assert.Equal(TsmTdaStatus.Unsupported, write.ErrorCode);
                Assert.Equal(RemoteInstallationResponse.InstallationErrorCode.LicenseDoesNotSupportOperation, install.Error);
            }
        }

        [Fact]
        public void CapabilityRequestFailsWithoutALicenceServer()
        {
            using (var stream = Connect())
            {
                var response = Request<CapabilityRequest>(stream, new GenerateCapabilityRequest(Username, Password, new[] { "ACT-1" }));

                Assert.Equal(CapabilityRequest.CapabilityRequestResult.FailureForSomeReason, response.Error);
            }
        }

        [Fact]
        public void CapabilityResponseIsRefusedWithoutALicenceAndTheConnectionGoesOn()
        {
            using (var stream = Connect())
            {
                var response = Request<ProcessCapabilityResponseResponse>(stream, new ProcessCapabilityResponse(Username, Password, new byte[] { 1, 2, 3 }));
                var information = Request<ProductionInformationResponse>(stream, new ProductionInformationRequest(Username, Password));

                Assert.Equal(ProcessCapabilityResponseResponse.CapabilityResponseResult.FailureForSomeReason, response.Error);
                Assert.StartsWith("File is not a capability response", response.ErrorText);
                Assert.Equal("", information.ErrorText);
            }
        }

        [Fact]
        public void ServiceLogIsSent()
        {
            using (var client = new TestClient())
            using (var stream = Connect())
            {
                client.Request<InformationResponse>(new InformationRequest());
                var response = Request<LogResponse>(stream, new LogRequest(LogRequest.LogType.CAS, Username, Password));

                Assert.Contains("Processing InformationRequest", Encoding.UTF8.GetString(response.Data));
            }
        }
    }
}
