/*
 * Handles DTMF carried in SIP INFO requests. An outgoing digit is serialized as an
 * application/dtmf-relay body with a fixed duration of 240 and sent at once through the info
 * manager. Incoming digits are queued and played one at a time. Each one starts only after the
 * previous one signals its end, and DtmfStarted and DtmfEnded are raised around it.
 */
namespace Ozeki.VoIP
{
    using Ozeki.Common;
    using System;
    using System.Collections.Concurrent;

    internal class CallInfoDtmfHandler
    {
        private ConcurrentQueue<InfoDtmfEvent> _queue;
        private object _sync;
        private bool _actionInProgress;
        private ILocalInfoManager _infoManager;

        /// <summary>
        /// Every outgoing INFO body carries this duration, and StopDTMFSignal returns it, so the
        /// stop result is this value rather than a measured time.
        /// </summary>
        private int _sipInfoDtmfDuration = 240;

        public event EventHandler<DtmfInfo> DtmfStarted;

        public event EventHandler<DtmfInfo> DtmfEnded;

        public CallInfoDtmfHandler(ILocalInfoManager infoManager)
        {
            this._infoManager = infoManager;
            this._queue = new ConcurrentQueue<InfoDtmfEvent>();
            this._sync = new object();
        }

        public void AddSignal(DtmfSignal signal)
        {
            InfoDtmfEvent item = new InfoDtmfEvent(signal, null, null);
            item.SignalEnded += new EventHandler<GenericEventArgs<DtmfSignal>>(this.DtmfEvent_SignalEnded);
            this._queue.Enqueue(item);
            this.TryNextDTMF();
        }

        /// <summary>
        /// The event is dequeued under the lock but started outside it. Example: digits 1 and 2
        /// arrive together. Digit 1 is dequeued and started with the flag set, so the call made for
        /// digit 2 returns early and leaves it queued until digit 1 ends.
        /// </summary>
        private void TryNextDTMF()
        {
            InfoDtmfEvent result;
            lock (this._sync)
            {
                if (this._actionInProgress)
                {
                    return;
                }
                if (this._queue.TryDequeue(out result))
                {
                    this._actionInProgress = true;
                }
            }
            if (result != null)
            {
                DtmfInfo dtmfInfo = new DtmfInfo(result.Signal, DtmfSignalingMode.SIPINFO);
                this.OnDtmfStarted(dtmfInfo);
                result.Start();
            }
        }

        /// <summary>
        /// The handler unsubscribes first so it cannot run twice for the same event. It then
        /// reports the end, clears the flag and starts the next queued signal, if any.
        /// </summary>
        private void DtmfEvent_SignalEnded(object sender, GenericEventArgs<DtmfSignal> e)
        {
            InfoDtmfEvent infoDtmfEvent = sender as InfoDtmfEvent;
            if (infoDtmfEvent == null)
            {
                return;
            }
            infoDtmfEvent.SignalEnded -= new EventHandler<GenericEventArgs<DtmfSignal>>(this.DtmfEvent_SignalEnded);
            DtmfInfo dtmfInfo = new DtmfInfo(infoDtmfEvent.Signal, DtmfSignalingMode.SIPINFO);
            this.OnDtmfEnded(dtmfInfo);
            lock (this._sync)
            {
                this._actionInProgress = false;
            }
            this.TryNextDTMF();
        }
        
        internal bool SendDTMFSignal(DtmfNamedEvents signal)
        {
            string data = ApplicationDtmfRelayParser.Serialize(new DtmfSignal((int)signal, _sipInfoDtmfDuration));
            InfoData infoData = new InfoData("application", "dtmf-relay", data);
            return this._infoManager.SendInfo(infoData);
        }

        /// <summary>
        /// Nothing is sent here, because an INFO digit goes out as one request, so stopping only
        /// reports the configured duration.
        /// </summary>
        internal int StopDTMFSignal(DtmfNamedEvents signal)
        {
            return _sipInfoDtmfDuration;
        }

        private void OnDtmfStarted(DtmfInfo dtmfInfo)
        {
            EventHandler<DtmfInfo> dtmfStarted = this.DtmfStarted;
            if (dtmfStarted != null)
            {
                dtmfStarted(this, dtmfInfo);
            }
        }

        private void OnDtmfEnded(DtmfInfo dtmfInfo)
        {
            EventHandler<DtmfInfo> dtmfEnded = this.DtmfEnded;
            if (dtmfEnded != null)
            {
                dtmfEnded(this, dtmfInfo);
            }
        }

        /// <summary>
        /// The info manager is cast to LocalInfoManager, so any other ILocalInfoManager
        /// implementation makes Close throw. Queued signals that never started are detached and
        /// disposed, and then the queue is replaced with an empty one.
        /// </summary>
        internal void Close()
        {
            ((LocalInfoManager)_infoManager).Close();
            foreach (var evt in _queue)
            {
                evt.SignalEnded -= DtmfEvent_SignalEnded;
                evt.Dispose();
            }
            _queue = new ConcurrentQueue<InfoDtmfEvent>();
        }
    }
}
