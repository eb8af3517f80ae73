// Stand-in for the Android API: Android.Content.IServiceConnection.
using Android.OS;

namespace Android.Content
{
    public interface IServiceConnection
    {
        /// <summary>
        /// Called on the binding thread's looper with what the service's OnBind returned.
        /// </summary>
        void OnServiceConnected(ComponentName name, IBinder service);

        /// <summary>
        /// Called when the service's process dies.
        /// </summary>
        void OnServiceDisconnected(ComponentName name);
    }
}
