using System;
using System.Diagnostics;
using System.Threading;

namespace Ozeki.Common
{
    /// <summary>
    /// Periodic timer for media packets. A background thread raises Tick every Period
    /// milliseconds, measured on the high-resolution counter so that the ticks do not drift; ticks
    /// missed while a handler ran late are raised at once to catch up.
    /// </summary>
    public class MediaTimer : IDisposable
    {
        private readonly object _sync = new object();
        private Thread _thread;
        private volatile bool _running;
        private volatile int _period;

        public event EventHandler Tick;

        public MediaTimer(int period = 20)
        {
            _period = period;
        }

        /// <summary>
        /// Milliseconds between ticks. A change takes effect from the next tick.
        /// </summary>
        public int Period
        {
            get { return _period; }
            set { _period = value; }
        }

        public bool IsStarted
        {
            get { return _running; }
        }

        public void Start()
        {
            lock (_sync)
            {
                if (_running)
                    return;
                _running = true;
                _thread = new Thread(Run) { IsBackground = true, Name = "MediaTimer", Priority = ThreadPriority.AboveNormal };
                _thread.Start();
            }
        }

        /// <summary>
        /// A tick already being raised finishes; no more follow.
        /// </summary>
        public void Stop()
        {
            lock (_sync)
            {
                _running = false;
                _thread = null;
            }
        }

        public void Dispose()
        {
            Stop();
        }

        private void Run()
        {
            var clock = Stopwatch.StartNew();
            double next = _period;
            while (_running)
            {
                double wait = next - clock.Elapsed.TotalMilliseconds;
                if (wait > 1)
                {
                    Thread.Sleep((int)wait);
                    continue;
                }
                if (wait > 0)
                {
                    Thread.SpinWait(100);
                    continue;
                }
                if (!_running)
                    break;
                next += _period;
                var handler = Tick;
                if (handler != null)
                {
                    try
                    {
                        handler(this, EventArgs.Empty);
                    }
                    catch
                    {
                    }
                }
            }
        }
    }
}
