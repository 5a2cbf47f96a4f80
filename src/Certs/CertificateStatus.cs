/*
 * Outcome of CertValidator's OCSP check: good, revoked or unknown.
 */
namespace ObsaTra.Certs
{
    public enum CertificateStatus
    {
        Good, Revoked, Unknown
    }
}
