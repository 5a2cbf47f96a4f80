/*
 * Exception thrown by CertValidator's CRL check when the chain yields no issuer certificate; each
 * constructor passes its arguments unchanged to Exception.
 */
using System;
using System.Runtime.Serialization;
namespace ObsaTra.Exceptions
{
    public class CertNotFoundException : Exception
    {
        public CertNotFoundException() : base()
        {
        }

        public CertNotFoundException(String message) : base(message)
        {
        }

        public CertNotFoundException(String message, Exception innerException) : base(message, innerException)
        {
        }


        public CertNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
