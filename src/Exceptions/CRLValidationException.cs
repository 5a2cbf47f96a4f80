/*
 * Exception thrown by CertValidator when a downloaded CRL's signature does not verify with the
 * issuer's key; every constructor forwards to the matching Exception constructor.
 */
using System;
using System.Runtime.Serialization;
namespace ObsaTra.Exceptions
{
    public class CRLValidationException : Exception
    {
        public CRLValidationException() : base()
        {
        }

        public CRLValidationException(String message) : base(message)
        {
        }

        public CRLValidationException(String message, Exception innerException) : base(message, innerException)
        {
        }


        public CRLValidationException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
