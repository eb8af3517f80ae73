// Stand-in for the Android API: Android.OS.HandlerThread, a thread with its own looper.
using System.Threading;
using Android.Runtime;

namespace Android.OS
{
    public class HandlerThread : Java.Lang.Thread
    {
        ManualResetEventSlim _ended;

        public HandlerThread(string name) : base(name)
        {
        }

        /// <summary>
        /// The thread's looper; null until Start.
        /// </summary>
        public Looper Looper { get; private set; }

        /// <summary>
        /// Starts the thread and its loop (in the current process).
        /// </summary>
        public void Start()
        {
            Looper = new Looper(DeviceHost.CurrentProcess);
        }

        /// <summary>
        /// Ends the loop once the work already queued has run.
        /// </summary>
        public bool QuitSafely()
        {
            if (Looper == null)
                return false;
            _ended = new ManualResetEventSlim();
            var ended = _ended;
            Looper.Post(() => ended.Set());
            Looper.Quit();
            return true;
        }

        /// <summary>
        /// Waits until the loop has ended.
        /// </summary>
        public void Join()
        {
            _ended?.Wait();
        }
    }
}
