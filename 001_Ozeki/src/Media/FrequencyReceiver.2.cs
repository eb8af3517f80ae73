/*
 * Detects a single tone in 8 kHz audio chunks and reports either that the tone has ended or that
 * it never came in time. Start arms the detector and an optional watchdog timer. ReceiveData runs
 * the Goertzel magnitude check on each chunk and chooses between the two outcomes, and Stop or
 * Dispose disarm it. The timer is restarted on every chunk, so it fires only when data stops
 * arriving, while quiet chunks count toward the same timeout separately.
 */
using System;
using System.Timers;
using Ozeki.Common;

namespace Ozeki.Media
{
    internal class FrequencyReceiver : IDisposable
    {
        private readonly ILog logger = LogManager.GetLogger("Audio.FrequencyReceiver");

        private int _timeoutDuration;
        private int _frequency;
        private int _timeout;
        private Timer _timer;
        private bool _enabled;
        /// <summary>
        /// Set once any chunk reaches the magnitude threshold, so that a later quiet chunk reports
        /// the tone as found.
        /// </summary>
        private bool _findFrequency;

        public event EventHandler<EventArgs> FrequencyFound;
        public event EventHandler<EventArgs> FrequencyTimeOut;

        public void Start(int frequency, int timeout)
        {
            // Negative timeouts are treated as 0, which disables both the timer and the quiet-time
            // count.
            if (timeout < 0)
                timeout = 0;

            if (_enabled)
                Stop();

            this._frequency = frequency;
            this._timeout = timeout;

            if (timeout != 0)
            {
                if (_timer == null)
                {
                    _timer = new Timer(timeout);
                    _timer.Elapsed += timer_Elapsed;
                }
                else
                {
                    _timer.Interval = timeout;
                }

                _timer.Start();
            }

            _timeoutDuration = 0;
            _enabled = true;
            _findFrequency = false;
        }

        public void Stop()
        {
            if (!_enabled)
                return;

            if(_timer != null)
                _timer.Stop();

            this._enabled = false;
        }

        public void ReceiveData(byte[] data)
        {
            if (!_enabled)
                return;

            // Restarting the timer on each chunk makes it measure time since the last chunk, not
            // since Start.
            if (_timeout != 0)
            {
                _timer.Stop();
                _timer.Start();
            }

            double magnitude = FrequencyAnalizator.GoertzelMag(_frequency, 8000, data);
            // Each quiet chunk is counted as 20 ms, and FrequencyFound is raised on the first
            // quiet chunk after the tone, that is, when the tone ends. With a 1000 ms timeout and
            // no tone, the 50th quiet chunk brings the count to 1000 and raises FrequencyTimeOut.
            if (magnitude >= 0.01)
            {
                _findFrequency = true;
                _timeoutDuration = 0;
            }
            else
            {
                if (_timeout != 0)
                    _timeoutDuration += 20;

                if (_findFrequency)
                {
                    Stop();
                    if (FrequencyFound != null)
                        FrequencyFound(this, EventArgs.Empty);
                }
                else if(_timeout != 0 && _timeoutDuration >= _timeout)
                {
                    Stop();
                    LogManager.LogWithCode(logger, 50508, "Frequency receiver timeout - timeoutDuration >= timeout");
                    if (FrequencyTimeOut != null)
                        FrequencyTimeOut(this, EventArgs.Empty);
                }
            }
        }

        void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            _timer.Stop();
            LogManager.LogWithCode(logger, 50508, "Frequency receiver timeout - timer elapsed");
            if (FrequencyTimeOut != null)
                FrequencyTimeOut(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            Stop();
            if (_timer != null)
            {
                _timer.Stop();
                _timer.Elapsed -= timer_Elapsed;
                _timer.Dispose();
                _timer = null;
            }
        }
    }
}
