/*
 * Repeatedly raises ResponseRetransmission for one stored 2xx Response sent over an unreliable
 * transport. Start stores the response and starts a timer. Each tick raises the event while a
 * response is held, then doubles the interval up to a cap of 4000 ms, until Stop clears the
 * response or Dispose releases the timer. Start, Stop and the tick's interval update share one
 * lock.
 */
namespace Ozeki.VoIP
{
    using System;
    using System.Timers;
    using Ozeki.Common;
    using Ozeki.Network;

    public class Response2xxRetransmitter : IDisposable
    {
        private Timer _timer;
        private UInt32 _t1;
        private UInt32 _t2;
        private object _lockObj;

        public Response Response
        {
            get;
            private set;
        }

        public event EventHandler<GenericEventArgs<Response>> ResponseRetransmission;

        public Response2xxRetransmitter()
        {
            // Intervals are in milliseconds: the first tick fires after 500, then 1000, then 2000,
            // then 4000, and every 4000 after that.
            _t1 = 500;
            _t2 = 4000;
            _lockObj = new object();

            _timer = new Timer();
            _timer.Interval = _t1;
            _timer.Elapsed += Timer_Elapsed;
        }

        public void Start(Response response)
        {

            lock (_lockObj)
            {
                // Only the first response is kept; later Start calls are ignored until Stop clears
                // it.
                if (this.Response != null)
                {
                    return;
                }

                // Reliable transports need no retransmission, so the response is not stored and no
                // timer starts.
                if (response.TransportInfo.Protocol.IsReliable())
                    return;

                this.Response = response;

                if (_timer != null)
                    _timer.Start();
            }
        }

        public void Stop()
        {
            lock (_lockObj)
            {
                if (_timer != null)
                {
                    _timer.Stop();
                }

                // Clearing Response also silences a tick already in progress, because
                // OnResponseRetransmission returns when Response is null.
                Response = null;
            }
        }

        void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            OnResponseRetransmission();

            lock (_lockObj)
            {
                // _t1 is unsigned, so the <= 0 test holds only when doubling wraps it to exactly
                // zero. Starting from 500 that happens after 30 doublings, and until then Math.Min
                // keeps the interval at 4000.
                _t1 *= 2;

                if (_timer != null)
                {
                    _timer.Stop();

                    if (_t1 <= 0)
                        return;

                    _timer.Interval = Math.Min(_t1, _t2);
                    _timer.Start();
                }
            }
        }

        private void OnResponseRetransmission()
        {
            if (Response == null)
                return;

            if (ResponseRetransmission != null)
                ResponseRetransmission(this, new GenericEventArgs<Response>(Response));
        }

        #region IDisposable implementation

        int disposed;

        public void Dispose()
        {
            // Interlocked.Exchange lets only the first Dispose call release the timer; later calls
            // return at once.
            if (System.Threading.Interlocked.Exchange(ref disposed, 1) != 0)
            {
                return;
            }

            if (_timer != null)
            {
                _timer.Stop();
                // After disposal _timer is null, which is why Start, Stop and the tick handler
                // check it before use.
                _timer.Elapsed -= Timer_Elapsed;
                _timer.Dispose();
                _timer = null;
            }
        }

        #endregion
    }
}
