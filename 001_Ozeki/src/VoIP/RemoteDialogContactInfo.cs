using Ozeki.Network;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Information about remote dialog contact.
    /// </summary>
    public class RemoteDialogContactInfo
    {
        /// <summary>
        /// The contact address of the remote dialog contact.
        /// </summary>
        public AddrSpec ContactAddress { get; private set; }
        /// <summary>
        /// Determines if the transport is set in contact.
        /// </summary>
        public bool ContainedTransportParam { get; private set; }
        /// <summary>
        /// The transport type of the contact.
        /// </summary>
        public TransportType TransportType { get; private set; }

        /// <summary>
        /// RemoteDialogContactInfo constructor
        /// </summary>
        /// <param name="contactParam"></param>
        public RemoteDialogContactInfo(ContactParam contactParam)
        {
            // Item1 says whether the contact had a transport parameter, and Item2 is the transport
            // type that applies.
            var temp = contactParam.GetTransportType();
            TransportType = temp.Item2;
            ContainedTransportParam = temp.Item1;
            // A bare address spec is used first. Otherwise the address comes from the
            // name-address, and if neither exists ContactAddress stays null.
            if(contactParam.AddrSpec != null)
            {
                ContactAddress = contactParam.AddrSpec;
                return;
            }
            if(contactParam.NameAddress != null)
            {
                ContactAddress = contactParam.NameAddress.AddrSpec;
            }
        }

        internal System.Net.IPEndPoint GetIPEndPoint()
        {
            // The port depends on the transport type, so the default port for that transport is
            // used when none is given.
            var addrPort = ContactAddress.GetAddressPort(TransportType);
            return IPEndPointResolver.CreateIPEndPoint(addrPort.Item1, addrPort.Item2);
        }
    }
}
