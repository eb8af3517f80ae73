using System;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Event parameter that transports the old and new transport dialog informations.
    /// </summary>
    public class DialogTransportChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The old transport information
        /// </summary>
        public TransportInfo OldTransportInfo { get; private set; }
        /// <summary>
        /// The new transport informations
        /// </summary>
        public TransportInfo NewTransportInfo { get; private set; }
        /// <summary>
        /// DialogTransportChangedEventArgs consturctor
        /// </summary>
        /// <param name="oldTransport"></param>
        /// <param name="newTransport"></param>
        public DialogTransportChangedEventArgs(TransportInfo oldTransport, TransportInfo newTransport)
        {
            // The old and new values are both kept, so handlers can compare them or move state
            // keyed by the old transport.
            OldTransportInfo = oldTransport;
            NewTransportInfo = newTransport;
        }
    }
}
