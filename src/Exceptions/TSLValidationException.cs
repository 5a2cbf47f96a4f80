/*
 * Exception type whose four constructors mirror those of Exception, including the one taking
 * SerializationInfo and StreamingContext, and add no state.
 */
using System;
using System.Runtime.Serialization;
namespace ObsaTra.Exceptions
{
    public class TSLValidationException : Exception
    {
        public TSLValidationException() : base()
        {
        }

        public TSLValidationException(String message) : base(message)
        {
        }

        public TSLValidationException(String message, Exception innerException) : base(message, innerException)
        {
        }


        public TSLValidationException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
