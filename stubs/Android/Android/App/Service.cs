// Stand-in for the Android API: Android.App.Service. The phone (DeviceHost) creates one instance per
// service class and runs its callbacks on the main looper of the service's process.
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace Android.App
{
    public abstract class Service : ContextWrapper
    {
        int _foregroundId;

        protected Service()
        {
        }

        public virtual void OnCreate()
        {
        }

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            return StartCommandResult.Sticky;
        }

        public abstract IBinder OnBind(Intent intent);

        public virtual void OnDestroy()
        {
        }

        public virtual void OnTrimMemory(TrimMemory level)
        {
        }

        /// <summary>
        /// Shows the notification as the service's ongoing one.
        /// </summary>
        public void StartForeground(int id, Notification notification)
        {
            _foregroundId = id;
            DeviceHost.Notify(id, notification);
        }

        public void StopForeground(bool removeNotification)
        {
            if (removeNotification)
                DeviceHost.CancelNotification(_foregroundId);
        }

        /// <summary>
        /// Stops the service unless a client is still bound to it.
        /// </summary>
        public void StopSelf()
        {
            DeviceHost.StopSelf(this);
        }
    }
}
