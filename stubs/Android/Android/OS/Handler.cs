// Stand-in for the Android API: Android.OS.Handler, handling messages on its looper's thread.
using System;
using Android.Runtime;

namespace Android.OS
{
    public class Handler : Java.Lang.Object
    {
        readonly Action<Message> _handler;

        internal Looper Looper { get; }

        /// <summary>
        /// Binds to the current thread's looper; on a thread without one, to the main looper of the
        /// current process.
        /// </summary>
        public Handler(Action<Message> handler)
        {
            _handler = handler;
            Looper = Looper.MyLooper() ?? DeviceHost.CurrentProcess.MainLooper;
        }

        /// <summary>
        /// Binds to the given looper (a HandlerThread's); messages go to HandleMessage.
        /// </summary>
        public Handler(Looper looper)
        {
            Looper = looper;
        }

        public virtual void HandleMessage(Message msg)
        {
        }

        /// <summary>
        /// Queues the message for this handler; false when the looper has quit.
        /// </summary>
        internal bool Enqueue(Message msg)
        {
            msg.Target = this;
            return Looper.Post(() =>
            {
                if (_handler != null)
                    _handler(msg);
                else
                    HandleMessage(msg);
            });
        }
    }
}
