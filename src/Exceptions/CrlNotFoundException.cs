/*
 * Exception thrown by CertValidator's CRL check when the certificate lists no CRL distribution
 * URL; constructors forward unchanged to Exception.
 */
using System;
using System.Runtime.Serialization;
namespace ObsaTra.Exceptions
{
    public class CrlNotFoundException : Exception
    {
        public CrlNotFoundException() : base()
        {
        }

        public CrlNotFoundException(String message) : base(message)
        {
        }

        public CrlNotFoundException(String message, Exception innerException) : base(message, innerException)
        {
        }


        public CrlNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
