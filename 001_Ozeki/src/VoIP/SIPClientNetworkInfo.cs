using System;
using System.Net;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    /// <summary>
    ///     This class contains the networking related properties like local and public IP address.
    /// </summary>
    public class SIPClientNetworkInfo : EventArgs
    {
        #region Properties

        /// <summary>
        /// Gets the local network address in textual format.
        /// </summary>
        public string LocalAddress { get; internal set; }

        /// <summary>
        /// Gets the transport type.
        /// </summary>
        public TransportType TransportType { get; private set; }

        /// <summary>
        /// Gets the public address and port of the client. 
        /// </summary>
        public IPEndPoint PublicEndPoint { get; internal set; }

        #endregion

        /// <summary>
        /// Leaves every property unset, so LocalAddress and PublicEndPoint start as null.
        /// </summary>
        public SIPClientNetworkInfo()
        {
            
        }

        public SIPClientNetworkInfo(string localAddress, TransportType transportType)
        {
            LocalAddress = localAddress;
            TransportType = transportType;
        }

        /// <summary>
        /// Builds the info from an active transport; LocalAddress stays null when the transport has
        /// no local endpoint bound.
        /// </summary>
        public SIPClientNetworkInfo(TransportInfo transportInfo, IPEndPoint publicEndPoint)
        {
            LocalAddress = transportInfo.LocalEndPoint != null ? transportInfo.LocalEndPoint.Address.ToString() : null;
            PublicEndPoint = publicEndPoint;
            TransportType = transportInfo.Protocol;
        }
    }

    public static class SIPClientNetworkInfoEx
    {
        /// <summary>
        /// Merges only the fields the newer info actually carries, so an empty address or a null
        /// public endpoint never erases a known value. TransportType is never copied.
        /// </summary>
        public static void Update(this SIPClientNetworkInfo info, SIPClientNetworkInfo networkInfo)
        {
            if (!string.IsNullOrEmpty(networkInfo.LocalAddress))
            {
                info.LocalAddress = networkInfo.LocalAddress;
            }

            if (networkInfo.PublicEndPoint != null)
            {
                info.PublicEndPoint = networkInfo.PublicEndPoint;
            }
        }
    }
}
