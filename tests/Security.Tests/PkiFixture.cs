using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using Xunit;

namespace Security.Tests
{
    // Starts the stand-in CA (stubs/PkiStandIn) once on a free port for the tests of the "pki" collection.
    public class PkiFixture : IDisposable
    {
        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "pki-" + Guid.NewGuid().ToString("N"));
        public string BaseUrl => standIn.BaseUrl;
        private readonly PkiStandIn.PkiStandIn standIn;

        public PkiFixture()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            standIn = new PkiStandIn.PkiStandIn(port, Folder);
        }

        public X509Certificate2 Cert(string name) => X509CertificateLoader.LoadCertificateFromFile(Path.Combine(Folder, name + ".cer"));

        public void Dispose()
        {
            standIn.Dispose();
            Directory.Delete(Folder, true);
        }
    }

    [CollectionDefinition("pki")]
    public class PkiCollection : ICollectionFixture<PkiFixture> { }
}
