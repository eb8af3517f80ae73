// Stand-in for the Android API: Android.OS.RemoteException, thrown when the other side of a Messenger is gone.
namespace Android.OS
{
    public class RemoteException : Java.Lang.Throwable
    {
        public RemoteException(string message) : base(message)
        {
        }
    }
}
