// Stand-in for the Android API: Android.Content.Context. Its work (services, activities, broadcasts,
// permissions) is handed to the phone's side, DeviceHost.
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.Net;
using Android.Runtime;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string ActivityService = "activity";
        public const string AudioService = "audio";
        public const string ConnectivityService = "connectivity";
        public const string NotificationService = "notification";
        public const string BatteryService = "batterymanager";
        public const string CameraService = "camera";
        public const string NfcService = "nfc";
        public const string SensorService = "sensor";
        public const string TelephonyService = "phone";

        internal Context()
        {
        }

        public string PackageName => DeviceHost.PackageName;

        public Resources Resources => new Resources();

        public ContentResolver ContentResolver => new ContentResolver();

        public AssetManager Assets => new AssetManager();

        public PackageManager PackageManager => new PackageManager();

        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            return SharedPreferences.Get(name);
        }

        /// <summary>
        /// The activity, connectivity and notification managers; null for other names.
        /// </summary>
        public Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case ActivityService: return new ActivityManager();
                case AudioService: return new Android.Media.AudioManager();
                case ConnectivityService: return new ConnectivityManager();
                case NotificationService: return new NotificationManager();
                case BatteryService: return new Android.OS.BatteryManager();
                case CameraService: return new Android.Hardware.Camera2.CameraManager();
                case NfcService: return new Android.Nfc.NfcManager();
                case SensorService: return new Android.Hardware.SensorManager();
                case TelephonyService: return new Android.Telephony.TelephonyManager();
                default: return null;
            }
        }

        /// <summary>
        /// The receiver gets matching broadcasts on the calling thread's looper. A matching sticky
        /// broadcast is delivered at once and returned.
        /// </summary>
        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            return DeviceHost.RegisterReceiver(this, receiver, filter);
        }

        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            DeviceHost.UnregisterReceiver(receiver);
        }

        public void SendBroadcast(Intent intent)
        {
            DeviceHost.SendBroadcast(intent);
        }

        public ComponentName StartService(Intent service)
        {
            return DeviceHost.StartService(service);
        }

        public ComponentName StartForegroundService(Intent service)
        {
            // This does the same as StartService in this stub. Android also expects the service to
            // call StartForeground soon after it starts, or it stops the app.
            return DeviceHost.StartService(service);
        }

        public bool BindService(Intent service, IServiceConnection conn, Bind flags)
        {
            // The flags are ignored in this stub. On Android, a bind without Bind.AutoCreate does
            // not create a service that is not already running.
            return DeviceHost.BindService(service, conn);
        }

        public void UnbindService(IServiceConnection conn)
        {
            DeviceHost.UnbindService(conn);
        }

        /// <summary>
        /// Outside an activity the intent needs ActivityFlags.NewTask, as on Android.
        /// </summary>
        public void StartActivity(Intent intent)
        {
            DeviceHost.StartActivity(this, intent);
        }

        public Permission CheckSelfPermission(string permission)
        {
            return DeviceHost.IsGranted(permission) ? Permission.Granted : Permission.Denied;
        }
    }
}
