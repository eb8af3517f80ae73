/*
 * Assembles a fixed number of DTMF digits from a stream of audio frames and reports the finished
 * chain, a timeout or a tone error through DtmfChainDetected. Start arms it, and one System.Timers
 * timer bounds both the wait for the first digit and the gaps between digits. ReceiveData and the
 * timer callback lock on the instance, and raising the event disarms the detector until Start is
 * called again.
 */
using Ozeki.Common;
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
    /// Each detector has its own timer.
    /// </summary>
    private Timer _timer;
    private bool _enabled;
    private List<DtmfNamedEvents> _receivedDtmfs;
    private DtmfNamedEvents? _lastDtmf;
    private int _dtmfTimeout;

    public event EventHandler<DtmfDetectionEventArgs> DtmfChainDetected;

    /// <summary>
    /// A new list is allocated instead of clearing the old one, so a list handed out in an earlier
    /// event stays intact when a handler restarts the detector.
    /// </summary>
    public void Start(int timeout, int dtmfTimeout, int dtmfNum)
    {
      if (_enabled)
      {
        Stop();
      }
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

    public void Stop()
    {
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

    [MethodImpl(MethodImplOptions.Synchronized)]
    public void ReceiveData(byte[] data)
    {
      if (!_enabled)
      {
        return;
      }
      DtmfNamedEvents? namedEvent = null;
      // A detected tone re-arms the timer with the inter-digit timeout and resets the silence
      // counter.
      if (DtmfGenerator.Detect(data, out namedEvent, 8000))
      {
        _timer.Stop();
        _timer.Interval = _dtmfTimeout;
        _timer.Start();
        _dtmfTimeoutCount = 0;
      }
      else if (_receivedDtmfs.Count != 0)
      {
        // Each silent frame after the first digit adds 20; the exact check against 100 ends the
        // chain after five silent frames in a row.
        _dtmfTimeoutCount += 20;
      }

      // A digit is recorded on its falling edge: the tone is held in _lastDtmf while it lasts and
      // added when a silent frame follows. For example, frames 5, 5, silence, 7, silence give [5,
      // 7].
      if (!_lastDtmf.HasValue && namedEvent.HasValue)
      {
        _lastDtmf = namedEvent;
      }
      if (_lastDtmf.HasValue && namedEvent.HasValue)
      {
        DtmfNamedEvents? lastDtmf = _lastDtmf;
        DtmfNamedEvents? namedEvent2 = namedEvent;
        // A different tone with no silent frame in between flags an error, which stays set until
        // Start; the new tone replaces the held one.
        if (!(((lastDtmf.GetValueOrDefault() == namedEvent2.GetValueOrDefault()) ? (lastDtmf.HasValue == namedEvent2.HasValue) : false)))
        {
          _error = true;
          _lastDtmf = namedEvent;
        }
      }
      if (_lastDtmf.HasValue && !namedEvent.HasValue)
      {
        _receivedDtmfs.Add(_lastDtmf.Value);
        _lastDtmf = null;
      }

      if (_receivedDtmfs.Count == _dtmfNum)
      {
        OnReceivedFinished();
      }
      else if (_dtmfTimeoutCount == 100)
      {
        _error = true;
        _waitingForDtmfTimeout = true;
        OnReceivedFinished();
      }
    }

    /// <summary>
    /// Raised on a thread-pool thread; synchronised with ReceiveData.
    /// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    private void timer_Elapsed(object sender, ElapsedEventArgs e)
    {
      if (!_enabled)
      {
        return;
      }
      _error = true;
      _waitingForDtmfTimeout = true;
      OnReceivedFinished();
    }

    /// <summary>
    /// Stops first so that later frames and timer ticks are ignored. The handler runs while the
    /// lock is held and may call Start again.
    /// </summary>
    private void OnReceivedFinished()
    {
      Stop();
      EventHandler<DtmfDetectionEventArgs> handler = DtmfChainDetected;
      if (handler == null)
      {
        return;
      }
      handler(this, new DtmfDetectionEventArgs(_receivedDtmfs, _error, _waitingForDtmfTimeout, _receivedDtmfs.Count != 0));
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
      if (_receivedDtmfs != null)
      {
        _receivedDtmfs.Clear();
        _receivedDtmfs = null;
      }
    }
  }
}
