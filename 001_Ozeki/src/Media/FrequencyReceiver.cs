/*
 * Two tone detectors take audio chunks through ReceiveData and raise FrequencyFound or
 * FrequencyTimeOut. Each chunk is scored with FrequencyAnalizator.GoertzelMag at the configured
 * frequency and a rate of 8000, and a magnitude of 0.01 or more counts as the tone being present.
 * FrequencyLengthReceiver reports the tone only after it has lasted an expected length, measured
 * from byte counts. FrequencyReceiver reports it as soon as a quiet chunk follows any tone chunk.
 * Start must run before data is processed, and Dispose releases the instance's timer.
 */
using System;
using Ozeki.Common;
using Ozeki.Media;

namespace Ozeki.Media
{
    class FrequencyLengthReceiver : IDisposable
    {
        int _timeoutDuration;
        int _expectedLengthDuration;
        /// <summary>
        /// Bytes counted from the first chunk that has the tone; reset to zero when a detected tone
        /// ends too early.
        /// </summary>
        int _bytesSinceFirstDetection;
        /// <summary>
        /// Bytes received since Start; IsTimeout uses this for its data-driven timeout.
        /// </summary>
        int _bytesSinceStart;
        int _frequency;
        /// <summary>
        /// Timeout in milliseconds, also used as the timer interval; 0 turns off both the timer and
        /// the byte-count timeout.
        /// </summary>
        int _timeout;
        /// <summary>
        /// Each instance has its own timer; Start, Stop and Dispose act on this instance's
        /// timer only.
        /// </summary>
        System.Timers.Timer _timer;
        bool _enabled;
        /// <summary>
        /// Set once any chunk reaches the detection threshold, so that a later quiet chunk is
        /// treated as the end of the tone.
        /// </summary>
        bool _findFrequency;
        public event EventHandler<EventArgs> FrequencyFound;
        public event EventHandler<EventArgs> FrequencyTimeOut;

        public void Start(int frequency, int expectedLength, int timeout)
        {
            // A negative timeout becomes 0, which turns all timeout handling off.
            if (timeout < 0)
            {
                timeout = 0;
            }

            // Stopping first halts a running timer before its interval and the counters are
            // replaced.
            if (_enabled)
                Stop();

            this._frequency = frequency;
            this._timeout = timeout;

            if (timeout != 0)
            {
                // The timer is created on the first Start that has a timeout and reused
                // afterwards; later calls only change its interval.
                if (_timer == null)
                {
                    _timer = new System.Timers.Timer(timeout);
                    _timer.Elapsed += new System.Timers.ElapsedEventHandler(timer_Elapsed);
                }
                else
                {
                    _timer.Interval = timeout;
                }
                _timer.Start();
            }

            _bytesSinceStart = 0;
            _bytesSinceFirstDetection = 0;
            _timeoutDuration = 0;
            this._expectedLengthDuration = expectedLength;
            _enabled = true;
            _findFrequency = false;
        }

        public void Stop()
        {
            if (!_enabled)
                return;

            if (_timer != null)
            {
                _timer.Stop();
            }
            _enabled = false;
        }

        private bool IsTimeout()
        {
            // Divides the byte count by 8, so 8 bytes count as one unit of _timeout. With _timeout
            // 3000, 24008 bytes give 3001, which triggers the timeout.
            var totalSecondsSinceStart = _bytesSinceStart / (8.0);
            if (_timeout != 0 && totalSecondsSinceStart > _timeout)
            {
                Stop();
                var totalSecs = _bytesSinceFirstDetection / (8.0);
                LogManager.LogWithCode(logger, 50508, "Frequency receiver data timeout millseconds since start: " + totalSecondsSinceStart.ToString() + ", timeout: " + _timeout.ToString() + ", freq found state: " + _findFrequency.ToString() + ", " + totalSecs.ToString() + "ms");
                // Copying the delegate to a local keeps a concurrent unsubscribe from nulling it
                // between the check and the call.
                EventHandler<EventArgs> tempEvent = FrequencyTimeOut;
                if (tempEvent != null)
                {
                    tempEvent(this, EventArgs.Empty);
                }
                return true;
            }
            return false;
        }

        public void ReceiveData(byte[] data)
        {
            if (!_enabled)
                return;

            // The chunk is counted before the check, so the chunk that crosses the limit is the
            // one that triggers the timeout.
            _bytesSinceStart += data.Length;
            if (IsTimeout())
                return;

            // Restarting the timer on each chunk means it fires only when no data arrives for a
            // whole timeout interval.
            if (_timeout != 0)
            {
                _timer.Stop();
                _timer.Start();
            }

            double mag = FrequencyAnalizator.GoertzelMag(_frequency, 8000, data); 
            // A tone chunk only lengthens the measured tone; the decision waits for the first
            // quiet chunk.
            if (mag >= 0.01)
            {
                _findFrequency = true;
                _timeoutDuration = 0;
                _bytesSinceFirstDetection += data.Length;
                return;
            }

            if (_findFrequency)
            {
                _bytesSinceFirstDetection += data.Length;
                // With expectedLength 100, 400 tone bytes plus a 160-byte quiet chunk give 70, so
                // the count resets. 800 plus 160 give 120, and FrequencyFound is raised.
                var totalSecs = _bytesSinceFirstDetection / (8.0);
                if (totalSecs < _expectedLengthDuration)
                {
                    _bytesSinceFirstDetection = 0;
                    LogManager.LogWithCode(logger, 50508, "Frequency detected, but shorter than expected (" + (totalSecs * 1000).ToString() + " millisec)");
                    return;
                }
                // Stopping before the event is raised keeps later chunks from raising it again.
                Stop();

                EventHandler<EventArgs> tempEvent = FrequencyFound;
                if (tempEvent != null)
                {
                    tempEvent(this, EventArgs.Empty);
                    return;
                }
            }
        }

        /// <summary>
        /// Runs on a System.Timers.Timer callback thread when a whole interval passes with no
        /// ReceiveData call. It stops the timer but leaves _enabled set.
        /// </summary>
        void timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            _timer.Stop();
            LogManager.LogWithCode(logger, 50508, "Frequency receiver timeout - timer elapsed");
            EventHandler<EventArgs> tempEvent = FrequencyTimeOut;
            if (tempEvent != null)
            {
                tempEvent(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Disposes this instance's timer.
        /// </summary>
        public void Dispose()
        {
            // Stop clears _enabled, so a ReceiveData call made after disposal returns early and
            // never reaches the nulled timer.
            this.Stop();
            if (_timer != null)
            {
                _timer.Stop();
                _timer.Elapsed -= timer_Elapsed;
                _timer.Dispose();
				// Nulling the field lets a later Start create a new timer.
				_timer = null;
            }
        }

		ILog logger = LogManager.GetLogger("Audio.FrequencyReceiver");
	}

    /// <summary>
    /// Variant with no length requirement: the first quiet chunk after any tone chunk reports the
    /// tone.
    /// </summary>
    class FrequencyReceiver : IDisposable
    {
        /// <summary>
        /// Grows by 20 for each quiet chunk that comes before any tone, and is compared with
        /// _timeout.
        /// </summary>
        int _timeoutDuration;
        int _frequency;
        int _timeout;
        System.Timers.Timer _timer;
        bool _enabled;
        bool _findFrequency;
        public event EventHandler<EventArgs> FrequencyFound;
        public event EventHandler<EventArgs> FrequencyTimeOut;

        public void Start(int frequency, int timeout)
        { 
            if (timeout < 0)
            {
                timeout = 0;
            }

            if (_enabled)
                Stop();

            this._frequency = frequency;
            this._timeout = timeout;

            if (timeout != 0)
            {
                if (_timer == null)
                {
                    _timer = new System.Timers.Timer(timeout);
                    _timer.Elapsed += new System.Timers.ElapsedEventHandler(timer_Elapsed);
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

            if (_timer != null)
            {
                _timer.Stop();
            }
            _enabled = false;
        }

        public void ReceiveData(byte[] data)
        {
            if (!_enabled)
                return;

            if (_timeout != 0)
            {
                _timer.Stop();
                _timer.Start();
            }

            double mag = FrequencyAnalizator.GoertzelMag(_frequency, 8000, data);
            if (mag >= 0.01)
            {
                _findFrequency = true;
                // A tone chunk clears the quiet count.
                _timeoutDuration = 0;
                return;
            }

            if (_timeout != 0)
            {
                // With _timeout 1000, 50 quiet chunks in a row with no earlier tone reach 1000 and
                // raise FrequencyTimeOut.
                _timeoutDuration += 20;
            }

            // This chunk is quiet, so a tone detected earlier has just ended.
            if (_findFrequency)
            {
                Stop();

                EventHandler<EventArgs> tempEvent = FrequencyFound;
                if (tempEvent != null)
                {
                    tempEvent(this, EventArgs.Empty);
                    return;
                }
            }
            else
            {
                if (_timeout != 0)
                {
                    if (_timeoutDuration >= _timeout)
                    {
                        Stop();
                        LogManager.LogWithCode(logger, 50508, "Frequency receiver timeout - timeoutDuration >= timeout");
                        EventHandler<EventArgs> tempEvent = FrequencyTimeOut;
                        if (tempEvent != null)
                        {
                            tempEvent(this, EventArgs.Empty);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Callback thread from the timer; it stops the timer and reports a timeout without
        /// clearing _enabled.
        /// </summary>
        void timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            _timer.Stop();
            LogManager.LogWithCode(logger, 50508, "Frequency receiver timeout - timer elapsed");
            EventHandler<EventArgs> tempEvent = FrequencyTimeOut;
            if (tempEvent != null)
            {
                tempEvent(this, EventArgs.Empty);
            }
        }

        public void Dispose()
        {
            this.Stop();
            if (_timer != null)
            {
                _timer.Stop();
                _timer.Elapsed -= timer_Elapsed;
                _timer.Dispose();
				_timer = null;
            }
        }

		ILog logger = LogManager.GetLogger("Audio.FrequencyReceiver");
    }
}
