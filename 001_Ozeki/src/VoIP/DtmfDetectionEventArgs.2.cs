/*
 * Reports how a DTMF chain detection ended: the digits gathered, whether an error or timeout
 * occurred, and whether any digit arrived at all.
 */
using System;
using System.Collections.Generic;

namespace Ozeki.VoIP
{
    internal class DtmfDetectionEventArgs : EventArgs
    {
        public List<DtmfNamedEvents> DtmfEvents { get; private set; }
        public bool Error { get; private set; }
        public bool Timeout { get; private set; }
        public bool StartedDtmf { get; private set; }

        public DtmfDetectionEventArgs(List<DtmfNamedEvents> dtmfEvents, bool error, bool timeout, bool startedDtmf)
        {
            DtmfEvents = dtmfEvents;
            Error = error;
            Timeout = timeout;
            StartedDtmf = startedDtmf;
        }
    }
}
