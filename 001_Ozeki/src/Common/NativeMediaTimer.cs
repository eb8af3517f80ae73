using System;
using System.Runtime.InteropServices;

namespace Ozeki.Common
{
    /// <summary>
    /// Media timer on the Windows multimedia timer (winmm), which calls back every Period
    /// milliseconds at the best resolution the system offers.
    /// </summary>
    internal class NativeMediaTimer : IMediaTimer
    {
        private delegate void TimerCallback(int id, int msg, IntPtr user, IntPtr param1, IntPtr param2);

        [DllImport("winmm.dll")]
        private static extern int timeGetDevCaps(ref TimerCaps caps, int sizeOfTimerCaps);

        [DllImport("winmm.dll")]
        private static extern int timeSetEvent(int delay, int resolution, TimerCallback callback, IntPtr user, TimerMode mode);

        private TimerCallback _callback;
        private int _timerId;

        public int Period { get; set; } = 20;

        public event EventHandler Tick;

        public void Start()
        {
            if (_timerId != 0)
                return;
            var caps = new TimerCaps();
            timeGetDevCaps(ref caps, Marshal.SizeOf(typeof(TimerCaps)));
            // The callback is kept in a field so the collector does not free it while winmm holds it.
            _callback = OnTimer;
            _timerId = timeSetEvent(Period, caps.periodMin, _callback, IntPtr.Zero, TimerMode.Periodic);
        }

        private void OnTimer(int id, int msg, IntPtr user, IntPtr param1, IntPtr param2)
        {
            var handler = Tick;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
