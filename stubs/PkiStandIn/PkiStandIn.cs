// Stand-in for a certification authority's servers, which can't be had here: its CRL
// distribution point (GET /crl) and its OCSP responder (POST /ocsp), on http://127.0.0.1:<port>/;
// also for a time-stamping authority (POST /tsa, RFC 3161) and a TSL publisher (GET /tsl, signed by the CA).
// Each start makes a new CA, trusts it in the current user's Root store until it is disposed,
// and writes the certificates it issues to a folder: ca.cer, good.cer, revoked.cer, bare.cer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using Org.BouncyCastle.Asn1.Ocsp;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Store;
using BcCertificate = Org.BouncyCastle.X509.X509Certificate;

namespace PkiStandIn
{
    public class PkiStandIn : IDisposable
    {
        private readonly SecureRandom random = new SecureRandom();
        private readonly AsymmetricCipherKeyPair caKey, leafKey;
        private readonly BcCertificate caCert, tsaCert;
        private readonly X509Certificate2 trustedRoot;
        private readonly HashSet<BigInteger> issued = new HashSet<BigInteger>();
        private readonly Dictionary<BigInteger, (DateTime when, int reason)> revoked = new Dictionary<BigInteger, (DateTime, int)>();
        private readonly HttpListener listener = new HttpListener();

        public string BaseUrl { get; }

        public PkiStandIn(int port, string folder)
        {
            BaseUrl = "http://127.0.0.1:" + port + "/";
            var keys = new RsaKeyPairGenerator();
            keys.Init(new KeyGenerationParameters(random, 2048));
            caKey = keys.GenerateKeyPair();
            leafKey = keys.GenerateKeyPair();

            var caName = new X509Name("CN=PkiStandIn CA " + DateTime.UtcNow.ToString("yyyyMMddHHmmssfff") + ", O=PkiStandIn");
            caCert = Issue(caName, caName, caKey.Public, gen =>
            {
                gen.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(true));
                gen.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(KeyUsage.KeyCertSign | KeyUsage.CrlSign | KeyUsage.DigitalSignature));
            });
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, "ca.cer"), caCert.GetEncoded());
            File.WriteAllBytes(Path.Combine(folder, "good.cer"), IssueLeaf("good", true).GetEncoded());
            BcCertificate revokedCert = IssueLeaf("revoked", true);
            revoked[revokedCert.SerialNumber] = (DateTime.UtcNow, CrlReason.KeyCompromise);
            File.WriteAllBytes(Path.Combine(folder, "revoked.cer"), revokedCert.GetEncoded());
            File.WriteAllBytes(Path.Combine(folder, "bare.cer"), IssueLeaf("bare", false).GetEncoded());
            tsaCert = Issue(caCert.SubjectDN, new X509Name("CN=TSA, O=PkiStandIn"), leafKey.Public, gen =>
                gen.AddExtension(X509Extensions.ExtendedKeyUsage, true, new ExtendedKeyUsage(KeyPurposeID.IdKPTimeStamping)));

            trustedRoot = X509CertificateLoader.LoadCertificate(caCert.GetEncoded());
            using (var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                store.Add(trustedRoot);
            }

            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            listener.BeginGetContext(OnRequest, null);
        }

        private BcCertificate IssueLeaf(string name, bool withExtensions)
        {
            return Issue(caCert.SubjectDN, new X509Name("CN=" + name + ", O=PkiStandIn"), leafKey.Public, gen =>
            {
                if (!withExtensions) return;
                gen.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(KeyUsage.DigitalSignature | KeyUsage.NonRepudiation));
                var crlUrl = new GeneralNames(new GeneralName(GeneralName.UniformResourceIdentifier, BaseUrl + "crl"));
                gen.AddExtension(X509Extensions.CrlDistributionPoints, false,
                    new CrlDistPoint(new[] { new DistributionPoint(new DistributionPointName(crlUrl), null, null) }));
                gen.AddExtension(X509Extensions.AuthorityInfoAccess, false, new AuthorityInformationAccess(
                    X509ObjectIdentifiers.OcspAccessMethod, new GeneralName(GeneralName.UniformResourceIdentifier, BaseUrl + "ocsp")));
            });
        }

        private BcCertificate Issue(X509Name issuer, X509Name subject, AsymmetricKeyParameter publicKey, Action<X509V3CertificateGenerator> extensions)
        {
            var gen = new X509V3CertificateGenerator();
            var serial = new BigInteger(63, random).Add(BigInteger.One);
            gen.SetSerialNumber(serial);
            gen.SetIssuerDN(issuer);
            gen.SetSubjectDN(subject);
            gen.SetNotBefore(DateTime.UtcNow.AddHours(-1));
            gen.SetNotAfter(DateTime.UtcNow.AddYears(1));
            gen.SetPublicKey(publicKey);
            extensions(gen);
            issued.Add(serial);
            return gen.Generate(CaSigner());
        }

        private ISignatureFactory CaSigner() => new Asn1SignatureFactory("SHA256WITHRSA", caKey.Private, random);

        private void OnRequest(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(result);
                listener.BeginGetContext(OnRequest, null);
            }
            catch (Exception) { return; } // stopped
            using (var response = context.Response)
            {
                string path = context.Request.Url.AbsolutePath, method = context.Request.HttpMethod;
                byte[] body;
                if (method == "GET" && path == "/crl")
                {
                    body = Crl();
                    response.ContentType = "application/pkix-crl";
                }
                else if (method == "POST" && path == "/ocsp")
                {
                    body = Ocsp(ReadBody(context.Request));
                    response.ContentType = "application/ocsp-response";
                }
                else if (method == "POST" && path == "/tsa")
                {
                    body = Tsa(ReadBody(context.Request));
                    response.ContentType = "application/timestamp-reply";
                }
                else if (method == "GET" && path == "/tsl")
                {
                    body = Tsl();
                    response.ContentType = "application/xml";
                }
                else
                {
                    response.StatusCode = 404;
                    return;
                }
                response.OutputStream.Write(body, 0, body.Length);
            }
        }

        private static byte[] ReadBody(HttpListenerRequest request)
        {
            var buffer = new MemoryStream();
            request.InputStream.CopyTo(buffer);
            return buffer.ToArray();
        }

        private byte[] Crl()
        {
            var gen = new X509V2CrlGenerator();
            gen.SetIssuerDN(caCert.SubjectDN);
            gen.SetThisUpdate(DateTime.UtcNow.AddMinutes(-1));
            gen.SetNextUpdate(DateTime.UtcNow.AddHours(1));
            foreach (var entry in revoked)
                gen.AddCrlEntry(entry.Key, entry.Value.when, entry.Value.reason);
            // The CRL carries only a CRL number and no authority key identifier extension, which
            // RFC 5280 requires of conforming CRL issuers; it is rebuilt and re-signed on every
            // request.
            gen.AddExtension(X509Extensions.CrlNumber, false, new CrlNumber(BigInteger.ValueOf(DateTime.UtcNow.Ticks)));
            return gen.Generate(CaSigner()).GetEncoded();
        }

        private byte[] Ocsp(byte[] request)
        {
            var gen = new BasicOcspRespGenerator(new RespID(caCert.SubjectDN));
            var ocspReq = new OcspReq(request);
            var nonce = ocspReq.RequestExtensions?.GetExtension(OcspObjectIdentifiers.PkixOcspNonce);
            if (nonce != null)
                gen.SetResponseExtensions(new X509Extensions(new Dictionary<object, object> { { OcspObjectIdentifiers.PkixOcspNonce, nonce } }));
            foreach (Req req in ocspReq.GetRequestList())
            {
                CertificateID id = req.GetCertID();
                CertificateStatus status = new UnknownStatus();
                if (id.MatchesIssuer(caCert) && revoked.TryGetValue(id.SerialNumber, out var entry))
                    status = new RevokedStatus(entry.when, entry.reason);
                else if (id.MatchesIssuer(caCert) && issued.Contains(id.SerialNumber))
                    status = CertificateStatus.Good;
                gen.AddResponse(id, status);
            }
            BasicOcspResp basic = gen.Generate(CaSigner(), null, DateTime.UtcNow);
            return new OCSPRespGenerator().Generate(OCSPRespGenerator.Successful, basic).GetEncoded();
        }

        private byte[] Tsa(byte[] request)
        {
            var tokens = new TimeStampTokenGenerator(leafKey.Private, tsaCert, TspAlgorithms.Sha256, "1.2.3.4.1");
            tokens.SetCertificates(X509StoreFactory.Create("Certificate/Collection", new X509CollectionStoreParameters(new[] { tsaCert })));
            return new TimeStampResponseGenerator(tokens, new[] { TspAlgorithms.Sha256, TspAlgorithms.Sha384, TspAlgorithms.Sha512 })
                .Generate(new TimeStampRequest(request), new BigInteger(63, random), DateTime.UtcNow).GetEncoded();
        }

        // A trusted-service status list in the ETSI TSL namespace that lists the CA, with an enveloped XML-DSig signature by the CA.
        private byte[] Tsl()
        {
            var doc = new XmlDocument { PreserveWhitespace = true };
            // Unlike a published ETSI TSL, the document holds only the CA certificate, with no
            // scheme information and no provider or service entries, and it is rebuilt and
            // re-signed on every GET.
            doc.LoadXml("<tsl:TrustServiceStatusList xmlns:tsl=\"http://uri.etsi.org/02231/v2#\"><tsl:X509Certificate>"
                + Convert.ToBase64String(caCert.GetEncoded()) + "</tsl:X509Certificate></tsl:TrustServiceStatusList>");
            using var rsa = RSA.Create();
            rsa.ImportParameters(DotNetUtilities.ToRSAParameters((Org.BouncyCastle.Crypto.Parameters.RsaPrivateCrtKeyParameters)caKey.Private));
            return Encoding.UTF8.GetBytes(Sign(doc, rsa, trustedRoot));
        }

        // Appends to the document an enveloped XML-DSig signature by the key, with the signer's certificate in its KeyInfo.
        public static string Sign(XmlDocument doc, RSA key, X509Certificate2 signer)
        {
            var signed = new SignedXml(doc) { SigningKey = key };
            var reference = new Reference("");
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            signed.AddReference(reference);
            signed.KeyInfo.AddClause(new KeyInfoX509Data(signer));
            signed.ComputeSignature();
            doc.DocumentElement.AppendChild(doc.ImportNode(signed.GetXml(), true));
            return doc.OuterXml;
        }

        public void Dispose()
        {
            listener.Close();
            using (var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                store.Remove(trustedRoot);
            }
        }
    }
}
