using System;
using System.Timers;
using Ozeki.Common;

namespace Ozeki.VoIP
{
    /// <summary>
    /// A keypad tone received in a SIP INFO request, played for its duration: Start sounds the tone
    /// on the wave player (if one is given) and SignalEnded is raised when the duration is over.
    /// </summary>
    internal class InfoDtmfEvent : IDisposable
    {
        private readonly DtmfEventWavePlayer _wavePlayer;
        private readonly ILog _logger;
        private readonly object _sync = new object();
        private Timer _timer;

        public DtmfSignal Signal { get; private set; }

        public event EventHandler<GenericEventArgs<DtmfSignal>> SignalEnded;

        public InfoDtmfEvent(DtmfSignal signal, DtmfEventWavePlayer wavePlayer, ILog logger)
        {
            Signal = signal;
            _wavePlayer = wavePlayer;
            _logger = logger;
        }

        public void Start()
        {
            lock (_sync)
            {
                if (_timer != null)
                    return;
                if (_logger != null)
                    _logger.Log(LogLevel.Debug, 0, string.Format("DTMF {0} started for {1} ms", Signal.Signal, Signal.Duration));
                if (_wavePlayer != null)
                    _wavePlayer.Start(Signal.Signal);
                // A timer needs a positive interval, so a zero duration ends after 1 ms.
                _timer = new Timer(Math.Max(1, Signal.Duration));
                _timer.AutoReset = false;
                _timer.Elapsed += Timer_Elapsed;
                _timer.Start();
            }
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            lock (_sync)
            {
                if (_timer == null)
                    return;
                StopTone();
            }
            var handler = SignalEnded;
            if (handler != null)
                handler(this, new GenericEventArgs<DtmfSignal>(Signal));
        }

        /// <summary>
        /// Stops a running tone without raising SignalEnded.
        /// </summary>
        public void Dispose()
        {
            lock (_sync)
            {
                if (_timer != null)
                    StopTone();
            }
        }

        private void StopTone()
        {
            _timer.Elapsed -= Timer_Elapsed;
            _timer.Dispose();
            _timer = null;
            if (_wavePlayer != null)
                _wavePlayer.Stop();
        }
    }
}
