using System;
using System.Security.Cryptography;
using System.Text;
using ObsaTra.Timestamp;
using Org.BouncyCastle.Tsp;
using Xunit;

namespace Security.Tests
{
    [Collection("pki")]
    public class TimestampUtilTests
    {
        private readonly PkiFixture pki;

        public TimestampUtilTests(PkiFixture pki) { this.pki = pki; }

        [Fact]
        public void SelloDeTiempoSobreElResumenDeLosDatos()
        {
            byte[] datos = Encoding.UTF8.GetBytes("documento a sellar");
            TimeStampToken sello = new TimestampUtil().ObtenerTimestamp(datos, TspAlgorithms.Sha256, pki.BaseUrl + "tsa");
            // Equality with SHA256.HashData shows the client sends the digest of the data, not the
            // data itself.
            Assert.Equal(SHA256.HashData(datos), sello.TimeStampInfo.GetMessageImprintDigest());
            Assert.Equal(TspAlgorithms.Sha256, sello.TimeStampInfo.MessageImprintAlgOid);

            // The expected message is the client's own, "Algoritmo no soportado.", not a reply
            // from the TSA.
            var e = Assert.Throws<Exception>(() => new TimestampUtil().ObtenerTimestamp(datos, "1.2.3.4", pki.BaseUrl + "tsa"));
            Assert.Equal("Algoritmo no soportado.", e.Message);

            e = Assert.Throws<Exception>(() => new TimestampUtil().ObtenerTimestamp(datos, TspAlgorithms.Sha1, pki.BaseUrl + "tsa"));
            Assert.StartsWith("La TSA rechazó la solicitud", e.Message);
        }
    }
}
