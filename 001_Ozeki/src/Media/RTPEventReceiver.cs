using System;
using System.Collections.Generic;
using Ozeki.Common;
using Ozeki.VoIP;

namespace Ozeki.Media
{
    /// <summary>
    /// Reads the telephone-event payloads of received RTP packets (RFC 4733 2.3; several 4-byte
    /// events may share a packet) and reports when each tone starts and ends.
    /// </summary>
    public class RTPEventReceiver
    {
        /// <summary>
        /// Telephone events are timed in 8000 Hz units, 8 to the millisecond.
        /// </summary>
        private const int UnitsPerMillisecond = 8;

        private readonly HashSet<int> _activeEvents = new HashSet<int>();

        /// <summary>
        /// Raised with the event code at the first packet of a tone.
        /// </summary>
        public event EventHandler<GenericEventArgs<int>> DtmfSignalStarted;

        /// <summary>
        /// Raised once at the first end packet of a tone (the sender repeats it), with the tone's
        /// length in milliseconds.
        /// </summary>
        public event EventHandler<GenericEventArgs<DtmfSignal>> DtmfSignalEnded;

        public void DTMFDataReceived(byte[] data)
        {
            for (int i = 0; i + 4 <= data.Length; i += 4)
            {
                int signal = data[i];
                bool end = (data[i + 1] & 0x80) != 0;
                int duration = (data[i + 2] << 8) | data[i + 3];

                bool started = false;
                bool ended = false;
                lock (_activeEvents)
                {
                    if (end)
                        ended = _activeEvents.Remove(signal);
                    else
                        started = _activeEvents.Add(signal);
                }

                if (started)
                {
                    var handler = DtmfSignalStarted;
                    if (handler != null)
                        handler(this, new GenericEventArgs<int>(signal));
                }
                if (ended)
                {
                    var handler = DtmfSignalEnded;
                    if (handler != null)
                        handler(this, new GenericEventArgs<DtmfSignal>(new DtmfSignal(signal, duration / UnitsPerMillisecond)));
                }
            }
        }
    }
}
