using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Xunit;

namespace Security.Tests
{
    // Starts the stand-in CA (stubs/PkiStandIn) once on a free port for the tests of the "pki" collection.
    public class PkiFixture : IDisposable
    {
        /// <summary>
        /// The GUID makes the folder name unique for each fixture, so separate runs never read each
        /// other's certificates.
        /// </summary>
        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "pki-" + Guid.NewGuid().ToString("N"));
        public string BaseUrl => standIn.BaseUrl;
        private readonly PkiStandIn.PkiStandIn standIn;
        // Issued by another CA, trusted but not in the TSL, whose serial number is that of the stand-in's CA; it names the stand-in's CRL.
        public X509Certificate2 DeOtraCa { get; }
        private readonly X509Certificate2 otraCa;

        public PkiFixture()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            standIn = new PkiStandIn.PkiStandIn(port, Folder);

            // One RSA key serves both the other CA and its leaf; the leaf is signed by firmante
            // under the CA's name, so it chains to otraCa.
            using var rsa = RSA.Create(2048);
            var nombre = new X500DistinguishedName("CN=Otra CA");
            var firmante = X509SignatureGenerator.CreateForRSA(rsa, RSASignaturePadding.Pkcs1);
            var ca = new CertificateRequest(nombre, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            // CA flag set with a path length of 0, marked critical, so the certificate can sign
            // only end-entity certificates.
            ca.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            otraCa = ca.Create(nombre, firmante, DateTimeOffset.UtcNow.AddHours(-1), DateTimeOffset.UtcNow.AddDays(1), Cert("ca").SerialNumberBytes.Span);
            var hoja = new CertificateRequest("CN=hoja", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            hoja.CertificateExtensions.Add(CertificateRevocationListBuilder.BuildCrlDistributionPointExtension(new[] { BaseUrl + "crl" }));
            // The leaf gets serial 1 and only a CRL distribution point, with no key usage or OCSP
            // pointer.
            DeOtraCa = hoja.Create(nombre, firmante, DateTimeOffset.UtcNow.AddHours(-1), DateTimeOffset.UtcNow.AddDays(1), new byte[] { 1 });
            RootStore(store => store.Add(otraCa));
        }

        private static void RootStore(Action<X509Store> change)
        {
            using var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            change(store);
        }

        /// <summary>
        /// Each call reads the file again and returns a new X509Certificate2 instance.
        /// </summary>
        public X509Certificate2 Cert(string name) => X509CertificateLoader.LoadCertificateFromFile(Path.Combine(Folder, name + ".cer"));

        public void Dispose()
        {
            standIn.Dispose();
            RootStore(store => store.Remove(otraCa));
            Directory.Delete(Folder, true);
        }
    }

    [CollectionDefinition("pki")]
    public class PkiCollection : ICollectionFixture<PkiFixture> { }
}
