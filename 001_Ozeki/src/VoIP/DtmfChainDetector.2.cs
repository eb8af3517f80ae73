/*
 * Collects a fixed-length chain of DTMF tones from successive audio buffers and raises
 * DtmfChainDetected once the chain is complete or detection gives up. Start arms a timer with the
 * initial timeout and resets the state. Each ReceiveData call runs detection on one buffer, pushes
 * the timer back to the inter-digit timeout whenever a tone is heard, and records a digit when its
 * tone ends. Timer expiry, or five silent buffers in a row after a digit, ends the chain with the
 * error flag set. Start, Stop, ReceiveData and the timer handler are synchronized on the instance,
 * so the timer thread and the audio thread do not interleave.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Timers;

namespace Ozeki.VoIP
{
    internal class DtmfChainDetector : IDisposable
    {
        private int _dtmfNum;
        private bool _error;
        private bool _waitingForDtmfTimeout;
        private int _dtmfTimeoutCount;
        /// <summary>
        /// Each detector owns its own timer, so starting, timing out or disposing one detector
        /// does not affect any other.
        /// </summary>
        private Timer _timer;
        private bool _enabled;
        private List<DtmfNamedEvents> _receivedDtmfs;
        private DtmfNamedEvents? _lastDtmf;
        private int _dtmfTimeout;

        public event EventHandler<DtmfDetectionEventArgs> DtmfChainDetected;

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Start(int timeout, int dtmfTimeout, int dtmfNum)
        {
            // Restarting an active detector stops it first, and an existing timer is reused with
            // the new interval rather than recreated.
            if (_enabled)
                Stop();

            if (_timer == null)
            {
                _timer = new Timer(timeout);
                _timer.Elapsed += timer_Elapsed;
                _timer.Start();
            }
            else
            {
                _timer.Stop();
                _timer.Interval = timeout;
                _timer.Start();
            }           

            _dtmfTimeout = dtmfTimeout;
            _dtmfNum = dtmfNum;
            _enabled = true;
            _error = false;
            _waitingForDtmfTimeout = false;
            _lastDtmf = null;
            _receivedDtmfs = new List<DtmfNamedEvents>(dtmfNum);
            _dtmfTimeoutCount = 0;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Stop()
        {
            if (!_enabled)
                return;

            if (_timer != null)
                _timer.Stop();

            _enabled = false;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void ReceiveData(byte[] data)
        {
            if(!_enabled)
                return;

            DtmfNamedEvents? currentDtmf = null;

            if (DtmfGenerator.Detect(data, out currentDtmf, 8000))
            {
                // Each detected tone restarts the countdown at the inter-digit timeout, replacing
                // the initial timeout given to Start.
                _timer.Stop();
                _timer.Interval = _dtmfTimeout;
                _timer.Start();
                _dtmfTimeoutCount = 0;
            }
            else if(_receivedDtmfs.Count != 0)
            {
                // Silence is counted in steps of 20 only once a digit has been recorded, so five
                // undetected buffers in a row reach 100 in the check below.
                _dtmfTimeoutCount += 20;
            }

            if (!_lastDtmf.HasValue && currentDtmf.HasValue)
            {
                _lastDtmf = currentDtmf;
            }

            // A different tone arriving with no silent buffer in between marks the chain as
            // erroneous, and the earlier tone is dropped without being recorded.
            if (_lastDtmf.HasValue && currentDtmf.HasValue)
            {
                if (_lastDtmf != currentDtmf)
                {
                    _error = true;
                    _lastDtmf = currentDtmf;
                }
            }

            // A digit is recorded only when its tone stops, so a tone held over many buffers
            // counts once.
            if (_lastDtmf.HasValue && !currentDtmf.HasValue)
            {
                _receivedDtmfs.Add(_lastDtmf.Value);
                _lastDtmf = null;
            }

            // With dtmfNum 4, this finishes on the first silent buffer after the fourth tone.
            if (_receivedDtmfs.Count == _dtmfNum)
            {
                OnReceivedFinished();
            }
            else
            {
                if (_dtmfTimeoutCount == 100)
                {
                    _error = true;
                    _waitingForDtmfTimeout = true;
                    OnReceivedFinished();
                }
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread; it is synchronized with ReceiveData and ignored once stopped.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (!_enabled)
                return;

            // Expiry of either the initial or the inter-digit timeout reports failure with
            // whatever digits were gathered.
            _error = true;
            _waitingForDtmfTimeout = true;
            OnReceivedFinished();
        }

        private void OnReceivedFinished()
        {
            // Stopping before raising the event makes later buffers and timer ticks return early.
            Stop();
            DtmfChainDetected?.Invoke(this, new DtmfDetectionEventArgs(_receivedDtmfs, _error, _waitingForDtmfTimeout, _receivedDtmfs.Count != 0));
        }

        public void Dispose()
        {
            Stop();
           
            // Disposing the timer here affects only this detector.
            if (_timer != null)
            {
                _timer.Stop();
                _timer.Elapsed -= timer_Elapsed;
                _timer.Dispose();
                _timer = null;
            }

            if (_receivedDtmfs != null)
            {
                _receivedDtmfs.Clear();
                _receivedDtmfs = null;
            }
        }
    }
}
