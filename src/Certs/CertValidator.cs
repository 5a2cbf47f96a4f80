/*
 * Checks an X.509 certificate against several sources: the platform chain builder, its key-usage
 * extension, the CRL named in its distribution points, the OCSP responder named in its authority
 * information access extension, and a signed XML trust list. Platform types (X509Certificate2,
 * X509Chain) locate the issuer, while BouncyCastle parses the raw DER to reach extensions, CRLs
 * and OCSP structures. Where an issuer is needed, it is taken as the second element of a freshly
 * built chain. The public checks share no state beyond two readonly constants, so a caller picks
 * the checks it needs and calls them in any order; each either returns a result or throws.
 */
using System;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Asn1.Ocsp;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.X509;
using System.IO;
using Org.BouncyCastle.Math;
using System.Xml.Serialization;
using System.Xml.Schema;
using ObsaTra.Exceptions;
using Org.BouncyCastle.Utilities;
using System.Collections;
using System.Collections.Generic;


namespace ObsaTra.Certs
{
    public class CertValidator
    {
        /// <summary>
        /// Builds a chain with online revocation checking on every element and hands that chain's
        /// status back through status. The return value comes from certificate.Verify(), which runs
        /// its own validation under the default policy, so the boolean and status come from two
        /// separate evaluations; callers wanting per-element reasons should read status.
        /// </summary>
        public Boolean VerificarCadenaCertificacion(X509Certificate2 certificate, out X509ChainStatus[] status)
        {
            X509Chain chain = new X509Chain();
            chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
            chain.ChainPolicy.RevocationFlag = X509RevocationFlag.EntireChain;
            // Each revocation URL fetch for this chain waits at most one second.
            chain.ChainPolicy.UrlRetrievalTimeout = TimeSpan.FromMilliseconds(1000);
            chain.ChainPolicy.VerificationFlags = X509VerificationFlags.NoFlag;
            chain.ChainPolicy.VerificationTime = DateTime.Now;

            // The boolean from Build is discarded; failures are visible only through ChainStatus.
            chain.Build(certificate);

            status = chain.ChainStatus;

            return certificate.Verify();
        }

        /// <summary>
        /// Returns true only when every bit set in usageFlag is also set in the certificate's
        /// key-usage extension. For example, asking for DigitalSignature | NonRepudiation on a
        /// certificate carrying only DigitalSignature gives false. A certificate without the
        /// extension throws rather than returning false.
        /// </summary>
        public Boolean VerificarUsoCertificado(X509Certificate2 certificate, X509KeyUsageFlags usageFlag)
        {
            X509KeyUsageExtension keyUsage = null;

            foreach (System.Security.Cryptography.X509Certificates.X509Extension extension in certificate.Extensions)
            {
                if (extension is X509KeyUsageExtension)
                {
                    keyUsage = (X509KeyUsageExtension)extension;
                    // Only the first key-usage extension found is considered.
                    break;
                }
            }

            if (keyUsage != null)
            {
                X509KeyUsageFlags flags = keyUsage.KeyUsages;
                return ((flags & usageFlag) == usageFlag);
            }
            else
            {
                throw new Exception("El campo \"Uso del Certificado\" no está definido en el certificado.");
            }
        }

        /// <summary>
        /// Downloads the CRL from the certificate's first distribution point, verifies it with the
        /// issuer's public key and looks the certificate up in it. Returns false with a null reason
        /// when the certificate is not listed. Returns true with the entry's reason code, or with
        /// null when the entry has no reason. Throws CrlNotFoundException with no distribution URL,
        /// CertNotFoundException with no issuer, CRLValidationException when the CRL signature
        /// fails.
        /// </summary>
        public Boolean CertificadoRevocadoPorCrl(X509Certificate2 x509Certificate2, out CrlReason razonRevocacion)
        {
            Org.BouncyCastle.X509.X509Certificate bcX509Certificate = null;
            Org.BouncyCastle.X509.X509CertificateParser bcX509parser = new Org.BouncyCastle.X509.X509CertificateParser();

            bcX509Certificate = bcX509parser.ReadCertificate(x509Certificate2.RawData);

            IList<string> crlUrls = new List<string>();
            // The same raw DER is parsed again as a plain ASN.1 structure to reach the extensions
            // of the to-be-signed part.
            Asn1InputStream input = new Asn1InputStream(x509Certificate2.RawData);

            Asn1Sequence s = (Asn1Sequence)input.ReadObject();
            X509CertificateStructure certificateStructure = X509CertificateStructure.GetInstance(s);
            TbsCertificateStructure tbsCertificate = certificateStructure.TbsCertificate;
            X509Extensions extensions = tbsCertificate.Extensions;
            if (extensions != null)
            {
                Org.BouncyCastle.Asn1.X509.X509Extension ext = extensions.GetExtension(X509Extensions.CrlDistributionPoints);

                if (ext != null)
                {
                    Asn1OctetString value = ext.Value;
                    // The extension value is an OCTET STRING wrapping the DER of the distribution
                    // point list, so it is decoded a second time.
                    input = new Asn1InputStream(value.GetOctets());
                    CrlDistPoint distPoint = CrlDistPoint.GetInstance(input.ReadObject());
                    DistributionPoint[] dp = distPoint.GetDistributionPoints();
                    if (dp.Length > 0)
                    {
                        for (int i = 0; i < dp.Length; i++)
                        {
                            DistributionPointName dpn = dp[i].DistributionPointName;
                            // Each distribution point name is read as a list of general names, and
                            // every entry is taken as an IA5 string, the encoding used for URIs.
                            GeneralNames generalNames = GeneralNames.GetInstance(dpn.Name);
                            GeneralName[] names = generalNames.GetNames();
                            foreach (GeneralName name in names)
                            {
                                DerIA5String derStr = DerIA5String.GetInstance(name.Name);
                                crlUrls.Add(derStr.GetString());
                            }
                        }
                    }
                }
            }

            if (crlUrls.Count == 0) throw new CrlNotFoundException("El certificado no tiene rutas crl, no se puede validar revocación por crl");

            WebClient webClient = new WebClient();
            // Only the first collected URL is downloaded; any later ones are not used.
            Byte[] crlByteData = webClient.DownloadData(crlUrls[0]);
            input = new Asn1InputStream(crlByteData);

            Asn1Sequence seq = (Asn1Sequence)input.ReadObject();

            var certList = CertificateList.GetInstance(seq);

            var bcX509crl = new Org.BouncyCastle.X509.X509Crl(certList);

            // This chain is built with revocation checking off only to locate the issuer: element
            // 0 is the certificate itself and element 1 its issuer.
            X509Chain chain = new X509Chain();
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            chain.Build(x509Certificate2);
            if (chain.ChainElements.Count < 2)
                throw new CertNotFoundException("No se puede validar la CRL por que no se puede obtener el certificado del emisor");
            try
            {
                // Any verification error is rewrapped, so callers see a single exception type for
                // a CRL that does not match the issuer key.
                bcX509crl.Verify(bcX509parser.ReadCertificate(chain.ChainElements[1].Certificate.RawData).GetPublicKey());
            }
            catch (Exception ex)
            {
                throw new CRLValidationException("La firma de la CRL no corresponde al emisor del certificado", ex);
            }

            if (!bcX509crl.IsRevoked(bcX509Certificate))
            {
                razonRevocacion = null;
                return false;
            }
            // The entry is fetched by serial number to read its optional reason-code extension.
            var revokedEntry = bcX509crl.GetRevokedCertificate(bcX509Certificate.SerialNumber);
            if (revokedEntry.HasExtensions)
            {
                Asn1OctetString extOctetString = revokedEntry.GetExtensionValue(X509Extensions.ReasonCode);

                if (extOctetString != null)
                {

                    // The reason extension holds a DER ENUMERATED inside its octets;
                    // FromExtensionValue unwraps it before it becomes a CrlReason.
                    DerEnumerated de = (DerEnumerated)Org.BouncyCastle.X509.Extension.X509ExtensionUtilities.FromExtensionValue(extOctetString);

                    razonRevocacion = new CrlReason(de);

                }
                else
                {
                    razonRevocacion = null;
                }
            }
            else
            {
                razonRevocacion = null;
            }




            return true;
        }

        /// <summary>
        /// Asks the certificate's first OCSP responder for its status and returns Good, Revoked or
        /// Unknown as decided by ProcessOcspResponse. Throws when no issuer is found, when the
        /// certificate lists no OCSP URL, or when building, sending or checking the request or
        /// response fails.
        /// </summary>
        public CertificateStatus CertificadoRevocadoPorOCSP(X509Certificate2 x509Certificate2)
        {
            Org.BouncyCastle.X509.X509Certificate bcX509Certificate = null;
            Org.BouncyCastle.X509.X509Certificate bcIssuerCertificate = null;
            Org.BouncyCastle.X509.X509CertificateParser bcX509parser = new Org.BouncyCastle.X509.X509CertificateParser();

            bcX509Certificate = bcX509parser.ReadCertificate(x509Certificate2.RawData);

            X509Chain chain = new X509Chain();
            chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
            chain.ChainPolicy.RevocationFlag = X509RevocationFlag.EntireChain;
            chain.ChainPolicy.UrlRetrievalTimeout = new TimeSpan(1000);
            chain.ChainPolicy.VerificationFlags = X509VerificationFlags.NoFlag;
            chain.ChainPolicy.VerificationTime = DateTime.Now;

            chain.Build(x509Certificate2);

            if (chain.ChainElements.Count > 1)
            {
                // The issuer certificate is needed both to build the CertificateID and to verify
                // the response signature.
                bcIssuerCertificate = bcX509parser.ReadCertificate(chain.ChainElements[1].Certificate.RawData);
            }
            else
            {
                throw new Exception("No se puede usar validación OCSP por que no se puede obtener el certificado del emisor");
            }

            // GetOcspUrls returns null when the AIA extension is absent and an empty list when it
            // holds no OCSP entries; both cases end in the final else.
            List<string> urls = null;
            try
            {
                urls = GetOcspUrls(bcX509Certificate);
            }
            catch (Exception e)
            {
                throw e;
            }

            if (urls != null && urls.Count > 0)
            {
                // Only the first responder URL is tried.
                string url = urls[0];
                try
                {
                    OcspReq req = GenerateOcspRequest(bcIssuerCertificate, bcX509Certificate.SerialNumber);
                    byte[] binaryResp = PostData(url, req.GetEncoded(), "application/ocsp-request", "application/ocsp-response");
                    return ProcessOcspResponse(bcX509Certificate, bcIssuerCertificate, binaryResp, req);
                }
                catch (Exception e)
                {
                    throw e;
                }
            }
            else
            {
                throw new Exception("No hay respondedores OCSP registrados");
            }

        }

        #region OCSP Methods

        /// <summary>
        /// Walks the Authority Information Access sequence, where each AccessDescription is a pair
        /// of access method OID and location. Only entries whose method is OCSP contribute their
        /// URI string. Any parse error, such as a location that is not an IA5 string, is wrapped in
        /// one exception.
        /// </summary>
        private List<string> GetOcspUrls(Org.BouncyCastle.X509.X509Certificate cert)
        {
            List<string> ocspUrls = new List<string>();
            try
            {
                Asn1Object obj = GetExtensionValue(cert,
                    X509Extensions.AuthorityInfoAccess.Id);
                if (obj == null)
                {
                    return null;
                }
                Asn1Sequence AccessDescriptions = (Asn1Sequence)obj;
                IEnumerator elements = AccessDescriptions.GetEnumerator();
                while (elements.MoveNext())
                {
                    Asn1Sequence AccessDescription =
                        (Asn1Sequence)elements.Current;
                    DerObjectIdentifier ai =
                        (DerObjectIdentifier)AccessDescription[0];
                    if (ai.Equals(X509ObjectIdentifiers.OcspAccessMethod))
                    {
                        Asn1TaggedObject ato =
                            (Asn1TaggedObject)AccessDescription[1];
                        GeneralName gn = GeneralName.GetInstance(ato);
                        ocspUrls.Add(DerIA5String.GetInstance(gn.Name).GetString());
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Error parsing AIA.", e);
            }
            return ocspUrls;
        }

        /// <summary>
        /// Returns the parsed ASN.1 content of the extension with the given OID, after unwrapping
        /// its OCTET STRING. Returns null when cert is null or lacks the extension.
        /// </summary>
        private Asn1Object GetExtensionValue(Org.BouncyCastle.X509.X509Certificate cert, string oid)
        {
            if (cert == null)
            {
                return null;
            }

            DerObjectIdentifier ai = new DerObjectIdentifier(oid);
            Asn1OctetString octs = cert.GetExtensionValue(ai);
            if (octs == null)
            {
                return null;
            }
            byte[] bytes = octs.GetOctets();
            Asn1InputStream aIn = new Asn1InputStream(bytes);
            return aIn.ReadObject();
        }

        /// <summary>
        /// Identifies the target certificate by SHA-1 hashes of the issuer's name and key plus the
        /// serial number, the form in which the responder matches it.
        /// </summary>
        private OcspReq GenerateOcspRequest(
             Org.BouncyCastle.X509.X509Certificate issuerCert, BigInteger serialNumber)
        {
            CertificateID id = new CertificateID(
                 CertificateID.HashSha1, issuerCert, serialNumber);

            return GenerateOcspRequest(id);
        }

        private OcspReq GenerateOcspRequest(CertificateID id)
        {
            // Generate the OCSP request.

            OcspReqGenerator gen = new OcspReqGenerator();
            gen.AddRequest(id);

            // A 16-byte random nonce is attached as a non-critical request extension, so
            // ProcessOcspResponse can tie the reply to this request.
            ArrayList oids = new ArrayList();
            Hashtable values = new Hashtable();
            oids.Add(OcspObjectIdentifiers.PkixOcspNonce);

            var octets = new DerOctetString(new DerOctetString(RandomNumberGenerator.GetBytes(16)));
            values.Add(OcspObjectIdentifiers.PkixOcspNonce, new Org.BouncyCastle.Asn1.X509.X509Extension(false, octets));

            gen.SetRequestExtensions(new X509Extensions(oids, values));

            return gen.Generate();
        }

        /// <summary>
        /// Sends data in one POST with the given content type and Accept header and returns the
        /// whole response body. HTTP error statuses surface as exceptions from GetResponse.
        /// </summary>
        private Byte[] PostData(string url, Byte[] data, string contentType, string accept)
        {
            HttpWebRequest client = (HttpWebRequest)
                WebRequest.Create(url);

            client.Method = "POST";
            client.ContentType = contentType;
            client.ContentLength = data.Length;
            client.Accept = accept;

            Stream outputStream = client.GetRequestStream();
            outputStream.Write(data, 0, data.Length);
            outputStream.Close();

            HttpWebResponse response = (HttpWebResponse)client.GetResponse();

            Stream inputStream = response.GetResponseStream();

            Byte[] output = ToByteArray(inputStream);

            inputStream.Close();

            return output;
        }

        /// <summary>
        /// Chunk size, 32 KiB, used when copying a response stream into memory.
        /// </summary>
        private readonly int BufferSize = 32768;

        /// <summary>
        /// Copies until Read returns 0, so the whole stream ends up in memory whatever its size.
        /// </summary>
        private Byte[] ToByteArray(Stream stream)
        {
            Byte[] buffer = new Byte[BufferSize];

            MemoryStream ms = new MemoryStream();

            int read = 0;
            while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                ms.Write(buffer, 0, read);
            }

            return ms.ToArray();
        }

        /// <summary>
        /// Accepts only a Successful response status; any other status throws with its number. Then
        /// it checks the signature against the issuer key, the nonce, the certificate ID and both
        /// update times, and maps the single status to Good, Revoked or Unknown. A response
        /// carrying zero or several single responses returns Unknown without those per-response
        /// checks.
        /// </summary>
        private CertificateStatus ProcessOcspResponse(
            Org.BouncyCastle.X509.X509Certificate eeCert, Org.BouncyCastle.X509.X509Certificate issuerCert,
            Byte[] binaryResp, OcspReq req)
        {
            // Status here is the responder's processing status, not the certificate's status.
            OcspResp resp = new OcspResp(binaryResp);
            CertificateStatus retVal = CertificateStatus.Unknown;

            switch (resp.Status)
            {
                case OCSPRespGenerator.Successful:

                    BasicOcspResp basicResponse = (BasicOcspResp)resp.GetResponseObject();

                    ValidateResponse(basicResponse, issuerCert);

                    Asn1OctetString nonce = basicResponse.GetExtensionValue(OcspObjectIdentifiers.PkixOcspNonce);
                    // A response without a nonce is accepted; one that has a nonce must equal the
                    // request's nonce extension value.
                    if (nonce != null && !nonce.Equals(req.GetExtensionValue(OcspObjectIdentifiers.PkixOcspNonce)))
                    {
                        throw new Exception("Invalid OCSP nonce");
                    }

                    if (basicResponse.Responses.Length == 1)
                    {
                        SingleResp sr = basicResponse.Responses[0];

                        ValidateCertificateId(issuerCert, eeCert, sr.GetCertID());
                        ValidateThisUpdate(sr);
                        ValidateNextUpdate(sr);

                        object certStatus = sr.GetCertStatus();

                        // Good is compared against the library's Good value itself, while revoked
                        // and unknown are recognised by their types.
                        if (certStatus == Org.BouncyCastle.Ocsp.CertificateStatus.Good)
                        {
                            retVal = CertificateStatus.Good;
                        }
                        else if (certStatus is RevokedStatus)
                        {
                            retVal = CertificateStatus.Revoked;
                        }
                        else if (certStatus is UnknownStatus)
                        {
                            retVal = CertificateStatus.Unknown;
                        }
                    }
                    break;

                default:
                    throw new Exception("Unknown status '" + resp.Status + "'.");
            }

            return retVal;
        }

        /// <summary>
        /// The signature is checked against the issuer's own public key, so a response signed with
        /// any other key ends in "Invalid OCSP signature".
        /// </summary>
        private void ValidateResponse(BasicOcspResp or,
            Org.BouncyCastle.X509.X509Certificate issuerCert)
        {
            ValidateResponseSignature(or, issuerCert.GetPublicKey());
        }

        private void ValidateSignerAuthorization(
            Org.BouncyCastle.X509.X509Certificate issuerCert,
            Org.BouncyCastle.X509.X509Certificate signerCert)
        {
            bool authorized =
                issuerCert.IssuerDN.Equivalent(signerCert.IssuerDN)
                && signerCert.SerialNumber.Equals(issuerCert.SerialNumber);

            if (!authorized)
            {
                throw new Exception("Invalid OCSP signer");
            }
        }

        /// <summary>
        /// A false result from Verify is turned into an exception, so this check never returns a
        /// failure silently.
        /// </summary>
        private void ValidateResponseSignature(Org.BouncyCastle.Ocsp.BasicOcspResp or,
            Org.BouncyCastle.Crypto.AsymmetricKeyParameter aKey)
        {
            if (!or.Verify(aKey))
            {
                throw new Exception("Invalid OCSP signature");
            }
        }

        /// <summary>
        /// Rejects a response whose nextUpdate is at or before the current UTC time; a response
        /// without nextUpdate passes.
        /// </summary>
        private void ValidateNextUpdate(SingleResp resp)
        {
            if (resp.NextUpdate != null && resp.NextUpdate.Value != null)
            {
                DateTime dt_nextupdate = resp.NextUpdate.Value;

                if (dt_nextupdate.Ticks <= DateTime.UtcNow.Ticks)
                {

                    throw new Exception("Invalid next update.");
                }
            }
        }

        /// <summary>
        /// Allowed distance in milliseconds between thisUpdate and now: 36,000,000 ms is 10 hours.
        /// </summary>
        private readonly int MaxClockSkew = 36000000;

        /// <summary>
        /// Throws when thisUpdate is more than MaxClockSkew away from now in either direction. For
        /// example, a thisUpdate 11 hours old or 11 hours ahead is rejected, and one 9 hours old is
        /// accepted.
        /// </summary>
        private void ValidateThisUpdate(SingleResp resp)
        {
            DateTime dt_thisupdate = resp.ThisUpdate;

            if (Math.Abs(dt_thisupdate.Ticks - DateTime.UtcNow.Ticks) > TimeSpan.FromMilliseconds(MaxClockSkew).Ticks)
            {
                throw new Exception("Max clock skew reached.");
            }
        }

        /// <summary>
        /// Recomputes the expected ID from the issuer and end-entity certificates and compares the
        /// serial number and the issuer name hash with the response's ID; the issuer key hash is
        /// not compared.
        /// </summary>
        private void ValidateCertificateId(
            Org.BouncyCastle.X509.X509Certificate issuerCert, Org.BouncyCastle.X509.X509Certificate eeCert, CertificateID certificateId)
        {
            CertificateID issuedCertificateId = new CertificateID(
                CertificateID.HashSha1, issuerCert, eeCert.SerialNumber);

            if (!issuedCertificateId.SerialNumber.Equals(
                  certificateId.SerialNumber))
            {
                throw new Exception("Invalid certificate ID in response");
            }

            if (!Arrays.AreEqual(
                  issuedCertificateId.GetIssuerNameHash(),
                  certificateId.GetIssuerNameHash()))
            {
                throw new Exception("Invalid certificate Issuer in response");
            }
        }
        #endregion

        #region TSL Methods

        /// <summary>
        /// Returns true when the certificate's issuer appears, byte for byte, among the
        /// tsl:X509Certificate elements of the trust list downloaded from tslUrl. Throws when no
        /// issuer is found, when the download fails, or when the list's XML signature does not
        /// verify. Only the issuer is compared, so the certificate itself or its root being listed
        /// does not count.
        /// </summary>
        public Boolean ValidateTSL(X509Certificate2 x509Certificate2, string tslUrl)
        {
            bool response = false;

            X509Chain chain = new X509Chain();
            // The chain is built with the default policy, only to locate the issuer as element 1.
            chain.Build(x509Certificate2);
            X509Certificate2 x509issuer = null;

            if (chain.ChainElements.Count > 1)
            {
                x509issuer = chain.ChainElements[1].Certificate;
            }
            else
            {
                throw new Exception("No se puede encontrar el certificado emisor");
            }

            WebClient wb = new WebClient();
            Byte[] tslByteData = null;
            try
            {
                tslByteData = wb.DownloadData(tslUrl);
            }
            catch (Exception e)
            {
                throw new Exception("Error al intentar establecer comunicación con la TSL de Indecopi " + tslUrl, e);
            }

            XmlDocument doc = new XmlDocument();
            // A null XmlResolver stops the loader from fetching external resources the document
            // refers to. Preserving whitespace keeps the content exactly as signed, so the
            // signature digest can still match.
            doc.XmlResolver = null;
            doc.PreserveWhitespace = true;
            doc.Load(new MemoryStream(tslByteData));

            Boolean firmaValida = VerificarFirmaTSL(doc);

            if(!firmaValida)
                throw new Exception("La verificación de la firma del documento TSL ha fallado. No se puede firmar el documento.");

            // Elements are matched by their literal prefixed name, so the same elements under
            // another prefix would not be found.
            XmlNodeList intermediatesNodes = doc.GetElementsByTagName("tsl:X509Certificate");

            foreach(XmlNode node in intermediatesNodes)
            {
                string intermediateCACertString = node.InnerText;
                // Each element's text is base64 DER; a malformed entry throws from
                // FromBase64String or the constructor.
                X509Certificate2 intermediateCert = new X509Certificate2(Convert.FromBase64String(intermediateCACertString));

                // A match needs identical DER bytes, not just the same subject or key.
                if (Arrays.AreEqual(intermediateCert.RawData, x509issuer.RawData))
                {
                    response = true;
                    break;
                }
            }

            return response;
            
        }

        /// <summary>
        /// Checks the first XML-DSig Signature element with the first certificate found in its
        /// KeyInfo, and returns false when there is no signature or no such certificate. Passing
        /// false for verifySignatureOnly makes CheckSignature also validate that certificate, not
        /// only the signature.
        /// </summary>
        private bool VerificarFirmaTSL(XmlDocument xmlDocument)
        {
            XmlNodeList firmas = xmlDocument.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
            if (firmas.Count == 0) return false;
            SignedXml signedXml = new SignedXml(xmlDocument);
            signedXml.LoadXml((XmlElement)firmas[0]);
            foreach (KeyInfoClause clausula in signedXml.KeyInfo)
            {
                if (clausula is KeyInfoX509Data datos && datos.Certificates.Count > 0)
                    return signedXml.CheckSignature((X509Certificate2)datos.Certificates[0], false);
            }
            return false;
        }

        #endregion
    }
}
