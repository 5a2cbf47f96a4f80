/*
 * Exception type with the four standard constructors: empty, message, message with inner
 * exception, and the serialization form used to rebuild it from SerializationInfo.
 */
using System;
using System.Runtime.Serialization;
namespace ObsaTra.Exceptions
{
    public class CertificateChainException : Exception
    {
        public CertificateChainException() : base()
        {
        }

        public CertificateChainException(String message) : base(message)
        {
        }

        public CertificateChainException(String message, Exception innerException) : base(message, innerException)
        {
        }


        public CertificateChainException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
