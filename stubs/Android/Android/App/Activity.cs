// Stand-in for the Android API: Android.App.Activity. The phone (DeviceHost) runs its lifecycle on
// the main looper of the app's process.
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;

namespace Android.App
{
    public class Activity : ContextWrapper
    {
        public Activity()
        {
        }

        /// <summary>
        /// The intent that started the activity.
        /// </summary>
        public Intent Intent { get; set; }

        protected internal virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected internal virtual void OnStart()
        {
        }

        protected internal virtual void OnResume()
        {
        }

        protected internal virtual void OnPause()
        {
        }

        protected internal virtual void OnStop()
        {
        }

        protected internal virtual void OnDestroy()
        {
        }

        protected internal virtual void OnNewIntent(Intent intent)
        {
        }

        /// <summary>
        /// The phone answers as a user tapping Allow for the permissions the manifest asks for, then
        /// calls OnRequestPermissionsResult.
        /// </summary>
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            DeviceHost.RequestPermissions(this, permissions, requestCode);
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        /// <summary>
        /// Closes the activity: OnPause, OnStop and OnDestroy follow.
        /// </summary>
        public virtual void Finish()
        {
            DeviceHost.FinishActivity(this);
        }
    }
}
