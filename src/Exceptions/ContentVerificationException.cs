/*
 * Exception type whose constructors only forward to Exception, including the serialization
 * constructor, so message and inner exception behave as in the base class.
 */
using System;
using System.Runtime.Serialization;
namespace ObsaTra.Exceptions
{
    public class ContentVerificationException : Exception
    {
        public ContentVerificationException() : base()
        {
        }

        public ContentVerificationException(String message) : base(message)
        {
        }

        public ContentVerificationException(String message, Exception innerException) : base(message, innerException)
        {
        }


        public ContentVerificationException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
