/*
 * Wraps a System.Timers.Timer and adds RemainingTime by recording when the current interval began.
 * Start and each Elapsed callback stamp lastDate before the caller's Elapsed handlers run.
 */
using System;
using System.Threading;
using System.Timers;
using Timer = System.Timers.Timer;

namespace Ozeki.Common
{
    public class TimerEx : IDisposable
    {
        private Timer timer;
        private DateTime lastDate;
        private int disposed;

        public TimerEx(Int32 interval, Boolean autoreset = true)
        {
            this.timer = new Timer(interval);
            this.timer.AutoReset = autoreset;
            this.timer.Elapsed += timer_Elapsed;            
        }

        ~TimerEx()
        {
            this.Dispose(false);
        }

        public event ElapsedEventHandler Elapsed;

        public Double RemainingTime
        {
            get
            {
                // With AutoReset false the timer disables itself after firing, so this throws
                // until Start is called again.
                if (!this.Enabled) throw new InvalidOperationException("First start the timer");
                // The result is the interval minus the time since lastDate: an interval of 1000 ms
                // started 300 ms ago gives 700. Setting Enabled or Interval directly does not
                // restamp lastDate, and a late callback can make the result negative.
                return this.Interval - (DateTime.Now - this.lastDate).TotalMilliseconds;
            }
        }

        public Double Interval
        {
            get { return this.timer.Interval; }
            set { this.timer.Interval = value; }
        }

        public Boolean AutoReset
        {
            get { return this.timer.AutoReset; }
            set { this.timer.AutoReset = value; }
        }

        public Boolean Enabled
        {
            get { return this.timer.Enabled; }
            set { this.timer.Enabled = value; }
        }

        public void Start()
        {
            this.lastDate = DateTime.Now;
            this.timer.Start();
        }

        public void Stop()
        {
            this.timer.Stop();
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(Boolean disposing)
        {
            // Interlocked.Exchange lets only the first Dispose or finalizer call proceed, and the
            // finalizer path leaves the inner timer alone.
            if (Interlocked.Exchange(ref this.disposed, 1) != 0) return;
            if (disposing) this.timer.Dispose();
        }

        private void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            this.lastDate = DateTime.Now;
            // The handler is copied to a local so an unsubscribe between the null check and the
            // call cannot cause a null call; it is raised on a thread pool thread.
            var elapsedEventHandler = Elapsed;
            if (elapsedEventHandler != null) elapsedEventHandler(this, e);
        }
    }

    internal class TimerStartException : ApplicationException
    {
        public TimerStartException(string message) : base(message)
        {
        }
    }
}
