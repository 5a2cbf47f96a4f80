/*
 * Runs each check of the validator, timestamp and network utilities against one certificate file,
 * with the TSL URL and TSA URL as the second and third arguments, and prints one line per step.
 * The certificate is loaded before any step, outside Paso, so a missing or unreadable file ends
 * the program with an unhandled exception. Paso catches each step's failure and prints its
 * message, so later steps still run.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using ObsaTra.Certs;
using ObsaTra.Timestamp;
using ObsaTra.Utils;
using Org.BouncyCastle.Tsp;

// Uso: dotnet run --project example -- <certificado .cer> <url TSL> <url TSA>
var certificado = X509CertificateLoader.LoadCertificateFromFile(args[0]);
var validador = new CertValidator();

Paso("Conexión a internet", () => Util.ProbarConexionInternet().ToString());
Paso("Cadena de certificación", () =>
{
    bool valida = validador.VerificarCadenaCertificacion(certificado, out X509ChainStatus[] estados);
    // The status flags are joined into brackets, so a chain with no problems prints as "True []".
    return valida + " [" + string.Join(", ", Array.ConvertAll(estados, e => e.Status.ToString())) + "]";
});
Paso("Uso DigitalSignature", () => validador.VerificarUsoCertificado(certificado, X509KeyUsageFlags.DigitalSignature).ToString());
Paso("Revocado por CRL", () =>
{
    bool revocado = validador.CertificadoRevocadoPorCrl(certificado, out var razon);
    // A null reason adds nothing, so a certificate that is not listed prints just "False".
    return revocado + (razon == null ? "" : " (" + razon + ")");
});
Paso("Estado OCSP", () => validador.CertificadoRevocadoPorOCSP(certificado).ToString());
Paso("En la TSL", () => validador.ValidateTSL(certificado, args[1]).ToString());
Paso("Sello de tiempo", () =>
{
    // The stamp covers the certificate file's bytes exactly as read from disk, not a re-encoding
    // of the loaded certificate.
    TimeStampToken sello = new TimestampUtil().ObtenerTimestamp(File.ReadAllBytes(args[0]), TspAlgorithms.Sha256, args[2]);
    // GenTime is printed in round-trip "o" format, followed by the imprint digest in hex, which
    // for SHA-256 is the hash of those file bytes.
    return sello.TimeStampInfo.GenTime.ToString("o") + " " + Convert.ToHexString(sello.TimeStampInfo.GetMessageImprintDigest());
});

static void Paso(string nombre, Func<string> trabajo)
{
    string resultado;
    try { resultado = trabajo(); }
    catch (Exception e) { resultado = e.Message; }
    Console.WriteLine(nombre + ": " + resultado);
}
