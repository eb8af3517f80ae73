/*
 * A process-wide singleton that ticks once a second and calls Set on every registered DataCounter,
 * so each counter reports one interval of traffic. Adding a counter starts the timer, and removing
 * the last one stops it. The same lock guards list changes, ticks and Close, so a tick never walks
 * the list while it is being changed.
 */
using System.Collections.Generic;
using System.Timers;

namespace Ozeki.Network
{
    public class BandwidthMonitor
    {
        private static readonly BandwidthMonitor _instance;
        private Timer _timer;
        private List<DataCounter> _list;
        private object _sync;

        public static BandwidthMonitor Instance
        {
            get { return _instance; }
        }

        static BandwidthMonitor()
        {
            _instance = new BandwidthMonitor();
        }

        private BandwidthMonitor()
        {
            _list = new List<DataCounter>();
            _sync = new object();
            // The interval is in milliseconds, so ticks come every second, and counters treat each
            // tick as one second of data.
            _timer = new Timer(1 * 1000);
            _timer.Elapsed += Timer_Elapsed;
        }

        public void AddDataCounter(DataCounter counter)
        {
            lock (_sync)
            {
                _list.Add(counter);

                // Start is called on every add, so the timer runs whenever at least one counter is
                // registered.
                _timer.Start();
            }
        }

        public void RemoveDataCounter(DataCounter counter)
        {
            lock (_sync)
            {
                _list.Remove(counter);

                if(_list.Count == 0)
                {
                    _timer.Stop();
                }
            }
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            lock (_sync)
            {
                // Set runs while this lock is held, so each counter's Elapsed handlers also run
                // inside it.
                foreach (var counter in _list)
                {
                    counter.Set();
                }
            }
        }

        public void Close()
        {
            lock (_sync)
            {
                _timer.Stop();
                _timer.Dispose();
            }
        }
    }
}
