using System;
using System.Timers;
using Ozeki.Common;

namespace Ozeki.Media
{
    /// <summary>
    /// Reports a tone once it has been heard for at least the expected length and then stops. It
    /// reports a timeout when no audio or no tone arrives in time.
    /// </summary>
    class FrequencyLengthReceiver : IDisposable
    {
        public event EventHandler<EventArgs> FrequencyFound;
        public event EventHandler<EventArgs> FrequencyTimeOut;

        private int _timeoutDuration;
        private int _expectedLengthDuration;

        private int _bytesSinceFirstDetection;
        private int _bytesSinceStart;

        private int _frequency;
        private int _timeout;

        private ILog logger = LogManager.GetLogger("Audio.FrequencyReceiver");
        /// <summary>
        /// Each instance has its own timer, so starting or disposing one instance does not
        /// affect the others.
        /// </summary>
        private Timer _timer;

        /// <summary>
        /// Starts the frequency receiver.
        /// </summary>
        /// <param name="frequency">DTMF tone to listen for.</param>
        /// <param name="expectedLength">How long does the expected DTMF last, in milliseconds.</param>
        public void Start(int frequency, int expectedLength, int timeout)
        {
            // A negative timeout is clamped to 0, which disables both timeout checks.
            if (timeout < 0)
            {
                timeout = 0;
            }
            //If it's already enabled, we stop it and start a new one.
            if (_enabled)
            {
                Stop();
            }
            _frequency = frequency;
            _timeout = timeout;
            if (timeout != 0)
            {
                if (_timer == null)
                {
                    _timer = new Timer(timeout);
                    _timer.Elapsed += new ElapsedEventHandler(timer_Elapsed);
                }
                else
                {
                    _timer.Interval = timeout;
                }
                _timer.Start();
            }
            _bytesSinceStart = 0;
            _bytesSinceFirstDetection = 0; //no frequency found yet :(
            _timeoutDuration = 0;
            _expectedLengthDuration = expectedLength;
            _enabled = true;
            _findFrequency = false;
        }

        public void Stop()
        {
            //If it's already disabled, we don't have to stop it.
            if (!_enabled)
            {
                return;
            }

            if (_timer != null)
            {
                _timer.Stop();
            }
            _enabled = false;
        }

        /// <summary>
        /// Checks if we should stop NOW cause the receiver timed out.
        /// If yes, calls the Stop() method to stop the receiver.
        /// </summary>
        private bool IsTimeout()
        {
            // The byte counts are turned into milliseconds by assuming 8000 one-byte samples per
            // second. For example, 160 bytes is 20 ms.
            double elapsedBytes = (double)_bytesSinceStart / 8d;
            if (_timeout != 0 && elapsedBytes > _timeout)
            {
                Stop();
                double durationInMs = (double)_bytesSinceFirstDetection / 8;
                LogManager.LogWithCode(logger, 50508, new object[] { "Frequency receiver data timeout millseconds since start: " + elapsedBytes + ", timeout: " + _timeout + ", freq found state: " + _findFrequency + ", " + durationInMs + "ms" });
                var ev = FrequencyTimeOut;
                if (ev != null) ev(this, EventArgs.Empty);
                return true;
            }
            return false;
        }

        public void ReceiveData(byte[] data)
        {
            //If we are not enabled, return immediately
            if (!_enabled)
            {
                return;
            }

            _bytesSinceStart += data.Length;

            if (IsTimeout())
            {
                return;
            }

            // Each data packet restarts the timer, so the timer fires only when audio stops
            // arriving.
            if (_timeout != 0)
            {
                _timer.Stop();
                _timer.Start();
            }
            // Goertzel magnitude at a sample rate of 8000. A value of 0.01 or more counts as the
            // tone being present.
            if (FrequencyAnalizator.GoertzelMag(_frequency, 8000, data) >= 0.01)
            {
                _findFrequency = true;
                _timeoutDuration = 0;
                _bytesSinceFirstDetection += data.Length;
                return;
            }
            if (_findFrequency)
            {
                _bytesSinceFirstDetection += data.Length;

                double durationInMs = (double)_bytesSinceFirstDetection / 8;
                // A tone shorter than the expected length resets the count, but the found flag
                // stays set. Each silent packet after that resets the count again.
                if (durationInMs < _expectedLengthDuration)
                {
                    _bytesSinceFirstDetection = 0;
                    LogManager.LogWithCode(logger, 50508, new object[] { "Frequency detected, but shorter than expected (" + (durationInMs * 1000) + " millisec)" });
                    return;
                }

                //We have already heard this frequency long enough and stopped hearing it.
                //Stop everything now and trigger the FrequencyFound event!
                Stop();
                var ev = FrequencyFound;
                if (ev != null) ev(this, new EventArgs());
                return;
            }
        }

        private bool _enabled;
        private bool _findFrequency;
        void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Stop();
            LogManager.LogWithCode(logger, 50508, new object[] { "Frequency receiver timeout - timer elapsed" });
            var ev = FrequencyTimeOut;
            if (ev != null) ev(this, new EventArgs());
        }

        public void Dispose()
        {
            // This sets this instance's timer to null.
            Stop();
            if (_timer != null)
            {
                _timer.Stop();
                _timer.Elapsed -= timer_Elapsed;
                _timer.Dispose();
            }
            _timer = null;
        }
    }
}
