/*
 * Stand-in for the Atlas CMS server, for running and testing the service on this machine. It
 * listens with TLS on loopback and speaks the XML messages of Cyvavex.CAS.Common.Messages: a
 * position data request, login by password or PIN, role and user lists, and design requests,
 * answered from a data folder: users.txt (one "user password pin role" line per user), ports.txt
 * (one "aliasPort cryptoSyncPort" line, the position's ports) and the design archives in designs/.
 * When an archive is added to or removed from designs/, it tells the user logged in on each
 * connection that the design list changed. At start it makes a certificate authority, adds it to
 * the current user's root store (which .NET trusts off Windows) and serves a certificate for
 * 127.0.0.1 issued by it.
 * Usage: AtlasServer [dataFolder] [port]
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Cyvavex.CAS.Common.Messages.Common;
using AtlasLogin = Cyvavex.CAS.Common.Messages.Atlas.LoginMessage;
using AtlasDesignResponse = Cyvavex.CAS.Common.Messages.Atlas.DesignResponse;
using DesignResult = Cyvavex.CAS.Common.Messages.Client.DesignResponse.DesignResult;

namespace AtlasServer
{
    public class User
    {
        public string Name;
        public string Password;
        public string Pin;
        public string Role;
    }

    public static class Program
    {
        public static async Task Main(string[] args)
        {
            string dataFolder = args.Length > 0 ? args[0] : Path.Combine("stubs", "atlas", "data");
            int port = args.Length > 1 ? int.Parse(args[1]) : 7554;
            var certificate = CreateServerCertificate();
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine($"Atlas stand-in listening on 127.0.0.1:{port}, data in {dataFolder}");
            while (true)
            {
                var client = await listener.AcceptTcpClientAsync();
                _ = Task.Run(() => new Session(client, certificate, dataFolder).Run());
            }
        }

        private static X509Certificate2 CreateServerCertificate()
        {
            using (RSA caKey = RSA.Create(2048))
            using (RSA key = RSA.Create(2048))
            {
                var caRequest = new CertificateRequest("CN=Atlas stand-in CA", caKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                caRequest.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
                var ca = caRequest.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(30));
                using (var root = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
                {
                    root.Open(OpenFlags.ReadWrite);
                    foreach (var old in root.Certificates.Find(X509FindType.FindBySubjectName, "Atlas stand-in CA", false))
                        root.Remove(old);
                    root.Add(new X509Certificate2(ca.Export(X509ContentType.Cert)));
                }

                var request = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                var names = new SubjectAlternativeNameBuilder();
                names.AddIpAddress(IPAddress.Loopback);
                // A dual-mode client names the server by its IPv4-mapped IPv6 address.
                names.AddIpAddress(IPAddress.Loopback.MapToIPv6());
                request.CertificateExtensions.Add(names.Build());
                request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
                using (var cert = request.Create(ca, DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(29), new byte[] { 1, 2, 3, 4 }))
                using (var withKey = cert.CopyWithPrivateKey(key))
                {
                    return X509CertificateLoader.LoadPkcs12(withKey.Export(X509ContentType.Pfx), null);
                }
            }
        }
    }

    /// <summary>One connected service: reads its messages and answers them.</summary>
    public class Session
    {
        private readonly TcpClient _client;
        private readonly X509Certificate2 _certificate;
        private readonly string _dataFolder;
        private SslStream _stream;
        private User _loggedIn;

        public Session(TcpClient client, X509Certificate2 certificate, string dataFolder)
        {
            _client = client;
            _certificate = certificate;
            _dataFolder = dataFolder;
            Directory.CreateDirectory(DesignFolder);
        }

        public async Task Run()
        {
            using (_client)
            using (_stream = new SslStream(_client.GetStream()))
            using (var watcher = new FileSystemWatcher(DesignFolder, "*.tda"))
            {
                watcher.Created += DesignListChanged;
                watcher.Deleted += DesignListChanged;
                watcher.Renamed += DesignListChanged;
                try
                {
                    await _stream.AuthenticateAsServerAsync(_certificate);
                    watcher.EnableRaisingEvents = true;
                    var buffer = new byte[65536];
                    int read;
                    while ((read = await _stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                    {
                        foreach (var message in Message.Deserialize(new MemoryStream(buffer, 0, read)))
                            Handle(message);
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        private void DesignListChanged(object sender, FileSystemEventArgs e)
        {
            var user = _loggedIn;
            if (user == null)
                return;
            try
            {
                Send(new Cyvavex.CAS.Common.Messages.Atlas.DesignListChangedNotification { Username = user.Name });
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is InvalidOperationException)
            {
                // the connection ended meanwhile
            }
        }

        private Cyvavex.CAS.Common.Messages.Atlas.PositionDataResponse PositionData()
        {
            string path = Path.Combine(_dataFolder, "ports.txt");
            var ports = File.Exists(path) ? File.ReadAllText(path).Split((char[])null, StringSplitOptions.RemoveEmptyEntries) : new string[0];
            return new Cyvavex.CAS.Common.Messages.Atlas.PositionDataResponse
            {
                AliasPort = ports.Length > 0 ? int.Parse(ports[0]) : 0,
                CryptoSyncPort = ports.Length > 1 ? int.Parse(ports[1]) : 0
            };
        }

        private List<User> Users()
        {
            return File.ReadAllLines(Path.Combine(_dataFolder, "users.txt"))
                .Select(line => line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                .Where(fields => fields.Length == 4)
                .Select(fields => new User { Name = fields[0], Password = fields[1], Pin = fields[2], Role = fields[3] })
                .ToList();
        }

        private string DesignFolder => Path.Combine(_dataFolder, "designs");

        private void Handle(MessageBase message)
        {
            Console.WriteLine("Received " + message);
            switch (message)
            {
                case Cyvavex.CAS.Common.Messages.Atlas.PositionDataRequest _:
                    Send(PositionData());
                    break;
                case AtlasLogin login:
                    var user = Users().FirstOrDefault(u => u.Name == login.Username);
                    string expected = login.AuthorizationTokenType == AtlasLogin.AuthorizationMethod.PIN ? user?.Pin : user?.Password;
                    _loggedIn = user != null && expected == login.AuthorizationToken ? user : null;
                    Send(new LoginResponse
                    {
                        Result = _loggedIn != null ? LoginResponse.AtlasLoginStatus.Success : LoginResponse.AtlasLoginStatus.InvalidCredentials
                    });
                    if (_loggedIn != null)
                        Send(new DesignListMessage { Designs = Directory.GetFiles(DesignFolder).OrderBy(f => f).Select(Entry).ToList() });
                    break;
                case Cyvavex.CAS.Common.Messages.Atlas.LogoutMessage _:
                    _loggedIn = null;
                    break;
                case RoleListRequest _:
                    Send(new RoleListResponse { Roles = Users().Select(u => u.Role).Distinct().ToList() });
                    break;
                case UsersByRoleRequest request:
                    Send(new UsersByRoleResponse { Users = Users().Where(u => u.Role == request.Role).Select(u => u.Name).ToList() });
                    break;
                case DesignRequestMessage request:
                    SendDesign(request.FileName);
                    break;
            }
        }

        private static DesignResponseEntry Entry(string path)
        {
            return new DesignResponseEntry
            {
                DesignName = Path.GetFileNameWithoutExtension(path),
                FileName = Path.GetFileName(path),
                Timestamp = File.GetLastWriteTime(path).ToString(),
                FileHash = BitConverter.ToString(Cyvavex.CAS.Common.Utilities.File.CalculateChecksum(path)).Replace("-", string.Empty)
            };
        }

        private void SendDesign(string fileName)
        {
            string path = Path.Combine(DesignFolder, Path.GetFileName(fileName ?? ""));
            var response = new AtlasDesignResponse { FileName = fileName };
            if (_loggedIn == null)
                response.Result = DesignResult.NoActiveLogin;
            else if (!File.Exists(path))
                response.Result = DesignResult.FileDoesNotExist;
            else
            {
                response.Result = DesignResult.Success;
                response.Length = new FileInfo(path).Length;
            }
            // The data follows the response in the same write; the service reads it up to the length announced.
            Send(response, response.Result == DesignResult.Success ? File.ReadAllBytes(path) : null);
        }

        /// <summary>Sends the message, and the data that follows it if any, in one write.</summary>
        private void Send(MessageBase message, byte[] data = null)
        {
            using (var memory = new MemoryStream())
            {
                new Message(message).Serialize(memory);
                if (data != null)
                    memory.Write(data, 0, data.Length);
                lock (this)
                {
                    _stream.Write(memory.GetBuffer(), 0, (int)memory.Length);
                    _stream.Flush();
                }
            }
            Console.WriteLine("Sent " + message);
        }
    }
}
