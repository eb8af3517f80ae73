/*
 * Events raised when network availability or network addresses change.
 */
using System;

namespace Ozeki.Network
{
    interface INetworkChange
    {
        event EventHandler NetworkAvailabilityChanged;
        event EventHandler NetworkAddressChanged;
    }
}
