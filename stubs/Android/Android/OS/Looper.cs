// Stand-in for the Android API: Android.OS.Looper, one thread running queued work in order.
using System;
using System.Collections.Concurrent;
using System.Threading;
using Android.Runtime;

namespace Android.OS
{
    /// <summary>
    /// A message loop on its own background thread. Every emulated process has one (its main thread),
    /// on which the phone runs the process's activity, service and receiver callbacks.
    /// </summary>
    public sealed class Looper : Java.Lang.Object
    {
        [ThreadStatic]
        static Looper _myLooper;

        readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        readonly Thread _thread;

        internal ProcessRecord Process { get; }

        internal Looper(ProcessRecord process)
        {
            Process = process;
            _thread = new Thread(Loop) { IsBackground = true, Name = process.Name };
            _thread.Start();
        }

        public static void Prepare()
        {
            if (_myLooper != null)
                throw new System.InvalidOperationException("Only one Looper may be created per thread");
        }

        public static Looper MyLooper()
        {
            return _myLooper;
        }

        internal bool IsCurrent => Thread.CurrentThread == _thread;

        /// <summary>
        /// Queues the work; false once the loop has quit.
        /// </summary>
        internal bool Post(Action work)
        {
            try
            {
                _queue.Add(work);
                return true;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        /// <summary>
        /// Runs the work on the loop and waits for it (inline when already on the loop).
        /// </summary>
        internal void Run(Action work, TimeSpan timeout)
        {
            if (IsCurrent)
            {
                work();
                return;
            }

            using (var done = new ManualResetEventSlim())
            {
                if (Post(() => { try { work(); } finally { done.Set(); } }))
                    done.Wait(timeout);
            }
        }

        /// <summary>
        /// Ends the loop after the work already queued.
        /// </summary>
        internal void Quit()
        {
            _queue.CompleteAdding();
        }

        void Loop()
        {
            _myLooper = this;
            DeviceHost.EnterProcess(Process);
            foreach (var work in _queue.GetConsumingEnumerable())
            {
                try
                {
                    work();
                }
                catch (Exception e)
                {
                    DeviceHost.ReportUncaught(e, _thread.Name);
                }
            }
        }
    }
}
