/*
 * Exception type with empty, message, message-plus-inner and serialization constructors, each
 * handing its arguments straight to the Exception base.
 */
using System;
using System.Runtime.Serialization;
namespace ObsaTra.Exceptions
{
    public class OCSPValidationException : Exception
    {
        public OCSPValidationException() : base()
        {
        }

        public OCSPValidationException(String message) : base(message)
        {
        }

        public OCSPValidationException(String message, Exception innerException) : base(message, innerException)
        {
        }


        public OCSPValidationException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
