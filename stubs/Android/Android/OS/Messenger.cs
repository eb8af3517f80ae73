// Stand-in for the Android API: Android.OS.Messenger, sending messages to a Handler in (possibly)
// another process.
namespace Android.OS
{
    public sealed class Messenger : Java.Lang.Object
    {
        readonly Handler _target;

        public Messenger(Handler target)
        {
            _target = target;
            Binder = new MessengerBinder(target);
        }

        public Messenger(IBinder target)
        {
            Binder = target;
            _target = ((MessengerBinder)target).Target;
        }

        public IBinder Binder { get; }

        /// <summary>
        /// Hands a copy of the message to the target handler's looper; throws RemoteException when
        /// the target's process has died.
        /// </summary>
        public void Send(Message message)
        {
            if (!_target.Enqueue(message.Parcel()))
                throw new RemoteException("The target of the messenger is dead.");
        }

        /// <summary>
        /// Two messengers are equal when they reach the same handler, as on Android.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is Messenger other && other._target == _target;
        }

        public override int GetHashCode()
        {
            return _target.GetHashCode();
        }

        sealed class MessengerBinder : Java.Lang.Object, IBinder
        {
            public MessengerBinder(Handler target)
            {
                Target = target;
            }

            public Handler Target { get; }
        }
    }
}
