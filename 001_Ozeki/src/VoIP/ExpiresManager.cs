using System.Timers;
using Ozeki.Common;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Times the refresh of a registration: Elapsed fires RegisterBeforeExpires seconds before
    /// the registration expires. With an expiry no longer than that margin, it fires at half the
    /// expiry.
    /// </summary>
    internal class ExpiresManager
    {
        private readonly Timer _timer;
        private readonly int _registerBeforeExpires;
        private readonly ILog _logger;

        public event ElapsedEventHandler Elapsed;

        public ExpiresManager(int expirationTime, int registerBeforeExpires, ILog logger)
        {
            _registerBeforeExpires = registerBeforeExpires;
            _logger = logger;
            _timer = new Timer();
            _timer.AutoReset = false;
            _timer.Elapsed += Timer_Elapsed;
            SetExpiresTimerInterval(expirationTime);
        }

        /// <summary>
        /// Sets the expiry (in seconds) the next refresh is timed from; a running timer restarts.
        /// </summary>
        public void SetExpiresTimerInterval(int expires)
        {
            int seconds = expires > _registerBeforeExpires ? expires - _registerBeforeExpires : expires / 2;
            if (seconds < 1)
                seconds = 1;

            bool running = _timer.Enabled;
            _timer.Stop();
            _timer.Interval = seconds * 1000.0;
            if (running)
                _timer.Start();
        }

        public void Start()
        {
            _timer.Stop();
            _timer.Start();
        }

        public void Stop()
        {
            _timer.Stop();
        }

        public void Close()
        {
            _timer.Stop();
            _timer.Elapsed -= Timer_Elapsed;
            _timer.Dispose();
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            var handler = Elapsed;
            if (handler != null)
                handler(this, e);
        }
    }
}
