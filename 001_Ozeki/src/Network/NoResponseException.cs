/*
 * A serializable SystemException that adds no state of its own. Its constructors only forward a
 * message, an inner exception or serialization data to the base class.
 */
using System;
using System.Net.Sockets;

namespace Ozeki.Network
{
    [Serializable]
    class NoResponseException : SystemException
    {
        public NoResponseException()
        {
        }

        /// <summary>
        /// A null message lets the base class supply its default text.
        /// </summary>
        public NoResponseException(Exception innerException) : base(null, innerException)
        {
        }

        public NoResponseException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected NoResponseException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }
}
