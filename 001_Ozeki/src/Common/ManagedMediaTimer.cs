using System;

namespace Ozeki.Common
{
    /// <summary>
    /// Media timer on a managed thread, for platforms without the native multimedia timer.
    /// </summary>
    internal class ManagedMediaTimer : IMediaTimer
    {
        private readonly MediaTimer _timer = new MediaTimer();

        public int Period
        {
            get { return _timer.Period; }
            set { _timer.Period = value; }
        }

        public event EventHandler Tick
        {
            add { _timer.Tick += value; }
            remove { _timer.Tick -= value; }
        }

        public void Start()
        {
            _timer.Start();
        }
    }
}
