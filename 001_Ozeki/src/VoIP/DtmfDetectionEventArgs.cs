/*
 * Reports one DtmfChainDetector run: the committed digits plus flags for error, timeout and
 * whether any digit was committed. AlarmReceiver picks its next state from these flags.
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
