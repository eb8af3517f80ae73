using System;
using System.Runtime.Serialization;

namespace Ozeki.Network
{
    /// <summary>
    /// Exception thrown when the received resource record is invalid.
    /// </summary>
    [Serializable]
    class OzInvalidDNSResponseException : SystemException
    {
        /// <summary>
        /// Creates the exception with the default message and no inner exception.
        /// </summary>
        public OzInvalidDNSResponseException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <code>OzInvalidDNSResponseException</code> class with a inner exception specified.
        /// </summary>
        /// <param name="innerException">The exception that is the cause of the current exception.</param>
        public OzInvalidDNSResponseException(Exception innerException) : base(null, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <code>OzInvalidDNSResponseException</code> class with a specified error message and
        /// inner exception specified.
        /// </summary>
        /// <param name="message">A string that describes the error.</param>
        /// <param name="innerException">The exception that is the cause of the current exception.</param>
        public OzInvalidDNSResponseException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Needed for a [Serializable] exception to be rebuilt on deserialization. It only forwards
        /// to the base class.
        /// </summary>
        protected OzInvalidDNSResponseException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
