/*
 * Immutable dictionary key that identifies a transport factory by local address, transport type
 * and share mode. Equality and hashing both use all three values, and a null address is allowed.
 */
using System;

namespace Ozeki.Network
{
    public class TransportAddressKey : IEquatable<TransportAddressKey>
    {
        public TransportAddressKey(string localAddress, TransportType transportType, TransportShareMode mode)
        {
            LocalAddress = localAddress;
            TransportType = transportType;
            ShareMode = mode;
        }

        public override bool Equals(object obj)
        {
            var other = obj as TransportAddressKey;
            if (other == null)
                return false;

            return Equals(other);
        }

        public override int GetHashCode()
        {
            // A null address is left out of the hash so GetHashCode is never called on null, and
            // two null-address keys still compare equal.
            if (LocalAddress == null)
            {
                return TransportType.GetHashCode() + ShareMode.GetHashCode();
            }
            return LocalAddress.GetHashCode() + TransportType.GetHashCode() + ShareMode.GetHashCode();
        }

        /// <summary>
        /// Expects a non-null argument. The object overload returns false for null before it
        /// delegates here.
        /// </summary>
        public bool Equals(TransportAddressKey other)
        {
            if (other.LocalAddress != LocalAddress)
                return false;

            if (other.TransportType != TransportType)
                return false;

            if (other.ShareMode != ShareMode)
                return false;

            return true;
        }

        public string LocalAddress { get; private set; }
        public TransportType TransportType { get; private set; }
        public TransportShareMode ShareMode { get; private set; }
    }
}
