using System;
using System.Collections.Generic;

namespace Ozeki.Network
{
    /// <summary>
    /// Passes on which local addresses appeared and which disappeared in one network change.
    /// </summary>
    public class NetworkAddressChangedEventArgs : EventArgs
    {
        /// <summary>
        /// returns the new addresses to witch our network address was changed
        /// </summary>
        public IEnumerable<string> NewAddresses { get; private set; }

        /// <summary>
        /// returns the old invalid addresses witch have been changed
        /// </summary>
        public IEnumerable<string> RemovedAddresses { get; private set; }

        /// <summary>
        /// Both lists are stored as given, without copying or checking for null.
        /// </summary>
        public NetworkAddressChangedEventArgs(IEnumerable<string> newAddresses, IEnumerable<string> removedAddresses)
        {
            NewAddresses = newAddresses;
            RemovedAddresses = removedAddresses;
        }
    }
}
