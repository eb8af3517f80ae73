using System;
using System.Net;

namespace Ozeki.Network
{
    /// <summary>
    /// This class represents informations about NAT.
    /// </summary>
    public class NatInfo : EventArgs
    {
        /// <summary>
        /// Gets the type of the nat.
        /// </summary>
        /// <value>The type of the nat.</value>
        public NatType NatType { get; private set; }

        /// <summary>
        /// Gets the public address.
        /// </summary>
        /// <value>The public address.</value>
        public IPAddress PublicAddress { get; private set; }

        /// <summary>
        /// Used before discovery finishes; PublicAddress stays null and the type is Unknown.
        /// </summary>
        internal NatInfo()
        {
            NatType = NatType.Unknown;
        }

        /// <summary>
        /// Creates a new instance of <see cref="NatInfo"/> with the provided parameters.
        /// </summary>
        /// <param name="type">Type of the nat.</param>
        /// <param name="ipAddress">The public IP address.</param>
        public NatInfo(NatType type, IPAddress ipAddress)
        {
            NatType = type;
            PublicAddress = ipAddress;
        }

        /// <summary>
        /// Returns a System.String that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="string"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Shows only the NAT type; the public address is left out of the text.
            return NatType.ToString();
        }
    }
}
