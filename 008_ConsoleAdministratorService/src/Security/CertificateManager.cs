using NLog;
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;

namespace ConsoleAdministratorService.Security
{
    public class CertificateManager
    {
        private ILogger Logger;

        public CertificateManager(ILogger logger)
        {
            Logger = logger;
        }

        /// <summary>Gets the certificate from store.</summary>
        /// <param name="certificateThumbprint">The certificate thumbprint.</param>
        /// <returns>X509Certificate2.</returns>
        public X509Certificate2 GetCertificateFromStore(string certificateThumbprint)
        {
            X509Store store = GetCertificateStore();

            if (certificateThumbprint != null)
            {
                try
                {
                    store.Open(OpenFlags.OpenExistingOnly);
                }
                catch (System.Security.SecurityException e)
                {
                    Logger.Info("PortunusController::GetOrGenerateCertificateFromStore() Exception while opening CertificateStore for read: " + e);
                    return null;
                }
                catch (CryptographicException e)
                {
                    Logger.Info("PortunusController::GetOrGenerateCertificateFromStore() Exception while opening CertificateStore for read: " + e);
                    return null;
                }
                var certificateCollection = store.Certificates.Find(
                    X509FindType.FindByThumbprint, certificateThumbprint, false);

                if (certificateCollection.Count >= 1)
                {
                    store.Close();
                    return certificateCollection[0];
                }
            }

            return null;
        }

        /// <summary>Gets the certificate store.</summary>
        /// <returns>X509Store.</returns>
        private X509Store GetCertificateStore()
        {
            Logger.Info("StoreName: {0} StoreLocation: {1}", StoreName.My.ToString(), StoreLocation.CurrentUser.ToString());
            return new X509Store(StoreName.My, StoreLocation.CurrentUser);
        }

        public X509Certificate2 GenerateCertificate(string certificateSubjectName, byte[] serialNumber)
        {
            using (RSA parent = RSA.Create(4096))
            using (RSA key = RSA.Create(2048))
            {
                var parentReq = new CertificateRequest("CN=" + certificateSubjectName, parent, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                parentReq.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
                parentReq.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(parentReq.PublicKey, false));

                using (X509Certificate2 parentCert = parentReq.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-45), DateTimeOffset.UtcNow.AddDays(365)))
                {
                    var req = new CertificateRequest("CN=" + certificateSubjectName, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                    req.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, false));
                    req.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(req.PublicKey, false));

                    using (X509Certificate2 cert = req.Create(parentCert, DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(90), serialNumber))
                    using (X509Certificate2 certWithKey = cert.CopyWithPrivateKey(key))
                    {
                        return new X509Certificate2(certWithKey.Export(X509ContentType.Pfx));
                    }
                }
            }
        }
    }
}
