using System;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using ObsaTra.Certs;
using ObsaTra.Exceptions;
using Org.BouncyCastle.Asn1.X509;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Sharing the "pki" collection gives these tests the same PkiFixture instance as
    /// TimestampUtilTests, and xUnit does not run tests of one collection in parallel.
    /// </summary>
    [Collection("pki")]
    public class CertValidatorTests
    {
        private readonly PkiFixture pki;
        private readonly CertValidator validator = new CertValidator();

        public CertValidatorTests(PkiFixture pki) { this.pki = pki; }

        [Fact]
        public void CadenaDeCertificacionConsultaLaRevocacion()
        {
            Assert.True(validator.VerificarCadenaCertificacion(pki.Cert("good"), out X509ChainStatus[] status));
            Assert.Empty(status);

            Assert.False(validator.VerificarCadenaCertificacion(pki.Cert("revoked"), out status));
            Assert.Contains(status, s => s.Status == X509ChainStatusFlags.Revoked);
        }

        [Fact]
        public void UsoDelCertificado()
        {
            Assert.True(validator.VerificarUsoCertificado(pki.Cert("good"), X509KeyUsageFlags.DigitalSignature));
            Assert.False(validator.VerificarUsoCertificado(pki.Cert("good"), X509KeyUsageFlags.KeyEncipherment));
            // bare has no KeyUsage extension, so a plain Exception is expected rather than false;
            // Assert.Throws matches the exact type, so a subclass thrown here would fail the test.
            var e = Assert.Throws<Exception>(() => validator.VerificarUsoCertificado(pki.Cert("bare"), X509KeyUsageFlags.DigitalSignature));
            Assert.Contains("Uso del Certificado", e.Message);
        }

        [Fact]
        public void RevocacionPorCrl()
        {
            Assert.False(validator.CertificadoRevocadoPorCrl(pki.Cert("good"), out CrlReason razon));
            Assert.Null(razon);

            Assert.True(validator.CertificadoRevocadoPorCrl(pki.Cert("revoked"), out razon));
            // The reason is compared by value with a newly built CrlReason, which works because
            // BouncyCastle ASN.1 objects compare by content.
            Assert.Equal(new CrlReason(CrlReason.KeyCompromise), razon);

            // bare names no CRL distribution point, so no CRL can be fetched for it.
            Assert.Throws<CrlNotFoundException>(() => validator.CertificadoRevocadoPorCrl(pki.Cert("bare"), out razon));
            Assert.Throws<CRLValidationException>(() => validator.CertificadoRevocadoPorCrl(pki.DeOtraCa, out razon));
        }

        [Fact]
        public void RevocacionPorOcsp()
        {
            Assert.Equal(CertificateStatus.Good, validator.CertificadoRevocadoPorOCSP(pki.Cert("good")));
            Assert.Equal(CertificateStatus.Revoked, validator.CertificadoRevocadoPorOCSP(pki.Cert("revoked")));
            // bare has no authority information access extension, so there is no OCSP URL to
            // query.
            var e = Assert.Throws<Exception>(() => validator.CertificadoRevocadoPorOCSP(pki.Cert("bare")));
            Assert.Equal("No hay respondedores OCSP registrados", e.Message);
        }

        [Fact]
        public void MembresiaEnLaTsl()
        {
            Assert.True(validator.ValidateTSL(pki.Cert("good"), pki.BaseUrl + "tsl"));

            string tsl = new HttpClient().GetStringAsync(pki.BaseUrl + "tsl").Result;
            string alterada = Path.Combine(pki.Folder, "alterada.xml");
            // Inserting a second certificate element changes the signed content after signing, so
            // the enveloped signature no longer matches the document.
            File.WriteAllText(alterada, tsl.Replace("<tsl:X509Certificate>",
                "<tsl:X509Certificate>" + Convert.ToBase64String(pki.Cert("bare").RawData) + "</tsl:X509Certificate><tsl:X509Certificate>"));
            var e = Assert.Throws<Exception>(() => validator.ValidateTSL(pki.Cert("good"), new Uri(alterada).AbsoluteUri));
            Assert.StartsWith("La verificación de la firma del documento TSL ha fallado", e.Message);

            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.LoadXml(tsl);
            doc.DocumentElement.RemoveChild(doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0]);
            using var rsa = RSA.Create(2048);
            var otro = new CertificateRequest("CN=Otro", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1).CreateSelfSigned(DateTimeOffset.UtcNow.AddHours(-1), DateTimeOffset.UtcNow.AddHours(1));
            File.WriteAllText(alterada, PkiStandIn.PkiStandIn.Sign(doc, rsa, otro));
            e = Assert.Throws<Exception>(() => validator.ValidateTSL(pki.Cert("good"), new Uri(alterada).AbsoluteUri));
            Assert.StartsWith("La verificación de la firma del documento TSL ha fallado", e.Message);

            // DeOtraCa's issuer is trusted in the Root store but not listed in the TSL, so the
            // result is false rather than an exception.
            Assert.False(validator.ValidateTSL(pki.DeOtraCa, pki.BaseUrl + "tsl"));

            // For the CA's own certificate the test expects an exception about the issuer
            // certificate, not true, even though that certificate is the one the TSL lists.
            e = Assert.Throws<Exception>(() => validator.ValidateTSL(pki.Cert("ca"), pki.BaseUrl + "tsl"));
            Assert.Equal("No se puede encontrar el certificado emisor", e.Message);
        }
    }
}
