using System;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Event data for a closed transport
    /// </summary>
    public class TransportClosedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets local IP address
        /// </summary>
        public string LocalAddress { get; set; }
        /// <summary>
        /// Gets or sets local port
        /// </summary>
        public int LocalPort { get; set; }
        /// <summary>
        /// Gets or sets remote IP address
        /// </summary>
        public string RemoteAddress { get; set; }
        /// <summary>
        /// Gets or sets remote port
        /// </summary>
        public int RemotePort { get; set; }
        /// <summary>
        /// Gets or sets protocol 
        /// </summary>
        public TransportType Protocol { get; set; }
        /// <summary>
        /// Gets or sets SIP message
        /// </summary>
        public SIPMessage SIPMessage { get; set; }
    }
}
