/*
 * Extends the partial ISIPDialog with a transport lookup whose fallback argument is optional and
 * null by default.
 */
using System;
using System.Collections.Generic;
using Ozeki.Network;
using Ozeki.Common;

namespace Ozeki.VoIP
{
    public partial interface ISIPDialog
    {
        TransportInfo GetTransportInfo(TransportInfo defaultTransport = null);
    }
}
