/*
 * Obtains an RFC 3161 timestamp token for a block of data. The data is hashed locally with the
 * digest named by an OID. The hash and a random 64-bit nonce go into a request that asks the TSA
 * to include its certificate, and the DER request is POSTed to the TSA URL. The reply is parsed,
 * checked against the request and its token returned; a reply without a token throws with the
 * TSA's status text.
 */
using System;
using System.IO;
using System.Net;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;

namespace ObsaTra.Timestamp
{
    public class TimestampUtil
    {

        /// <summary>
        /// oidAlgorithm must be one of the OIDs getMessageDigest recognises; it also names the
        /// imprint algorithm in the request, so the TSA knows how the hash was made.
        /// </summary>
        public TimeStampToken ObtenerTimestamp(byte[] data, string oidAlgorithm, string tsaUrl)
        {
            TimeStampRequestGenerator reqGenerator = new TimeStampRequestGenerator();
            reqGenerator.SetCertReq(true);

            byte[] digest = getMessageDigest(data, oidAlgorithm);
            TimeStampRequest singleTsRequest = reqGenerator.Generate(oidAlgorithm, digest, new BigInteger(64, new SecureRandom()));

            byte[] requestBytes = singleTsRequest.GetEncoded();

            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(tsaUrl);
            webRequest.Method = "POST";
            webRequest.ContentType = "application/timestamp-query";
            webRequest.ContentLength = requestBytes.Length;

            Stream stream = webRequest.GetRequestStream();
            stream.Write(requestBytes, 0, requestBytes.Length);
            stream.Close();

            HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse();
            Stream input = new BufferedStream(webResponse.GetResponseStream());
            TimeStampResponse tsResponse = new TimeStampResponse(input); 
            input.Close();
            // Validate checks the response against this request, such as the message imprint and
            // nonce, and throws on a mismatch.
            tsResponse.Validate(singleTsRequest);

            TimeStampToken timeStampToken = tsResponse.TimeStampToken;
            if (timeStampToken == null)
                throw new Exception("La TSA rechazó la solicitud: " + tsResponse.GetStatusString());

            return timeStampToken;
        }

        /// <summary>
        /// Maps the OID to a new BouncyCastle digest and hashes every byte of the data; for
        /// example, the SHA-256 OID yields a 32-byte result. Any OID not listed throws.
        /// </summary>
        private byte[] getMessageDigest(byte[] dataToDigest, string oidAlgorithm)
        {
            IDigest digest = null;

            if (oidAlgorithm.Equals(TspAlgorithms.MD5))
            {
                digest = new MD5Digest();
            }
            else if (oidAlgorithm.Equals(TspAlgorithms.Sha1))
            {
                digest = new Sha1Digest();
            }
            else if (oidAlgorithm.Equals(TspAlgorithms.Sha224))
            {
                digest = new Sha224Digest();
            }
            else if (oidAlgorithm.Equals(TspAlgorithms.Sha256))
            {
                digest = new Sha256Digest();
            }
            else if (oidAlgorithm.Equals(TspAlgorithms.Sha384))
            {
                digest = new Sha384Digest();
            }
            else if (oidAlgorithm.Equals(TspAlgorithms.Sha512))
            {
                digest = new Sha512Digest();
            }
            else if (oidAlgorithm.Equals(TspAlgorithms.RipeMD128))
            {
                digest = new RipeMD128Digest();
            }
            else if (oidAlgorithm.Equals(TspAlgorithms.RipeMD160))
            {
                digest = new RipeMD160Digest();
            }
            else if (oidAlgorithm.Equals(TspAlgorithms.RipeMD256))
            {
                digest = new RipeMD256Digest();
            }
            else if (oidAlgorithm.Equals(TspAlgorithms.Gost3411))
            {
                digest = new Gost3411Digest();
            }
            else
            {
                throw new Exception("Algoritmo no soportado.");
            }

            byte[] digResult = new byte[digest.GetDigestSize()];

            for (int i = 0; i < dataToDigest.Length; i++)
            {
                digest.Update(dataToDigest[i]);
            }

            digest.DoFinal(digResult, 0);
            return digResult;
        }
    }
}
