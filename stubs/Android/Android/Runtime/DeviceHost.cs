// Stand-in for the phone's system side, not an Android API: the activity and service managers, the
// broadcast hub, the permission dialog, the notification shade, the emulated processes and the
// device's settings. The stand-in classes hand their work to it; the Device program sets it up and
// drives it (Launch, SetNetwork, SendBroadcast, Shutdown).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Util;

namespace Android.Runtime
{
    public static class DeviceHost
    {
        static readonly object _sync = new object();
        static readonly TimeSpan WaitLimit = TimeSpan.FromSeconds(30);
        static readonly AsyncLocal<ProcessRecord> _current = new AsyncLocal<ProcessRecord>();
        static readonly List<ProcessRecord> _processes = new List<ProcessRecord>();
        static readonly List<Activity> _activities = new List<Activity>();
        static readonly Dictionary<Type, ServiceRecord> _services = new Dictionary<Type, ServiceRecord>();
        static readonly List<ReceiverRecord> _receivers = new List<ReceiverRecord>();
        static readonly Dictionary<string, Intent> _sticky = new Dictionary<string, Intent>();
        static readonly HashSet<string> _granted = new HashSet<string>();
        static readonly HashSet<string> _channels = new HashSet<string>();
        static readonly HashSet<string> _shown = new HashSet<string>();
        static int _nextPid = 1000;

        /// <summary>
        /// The device's data folder: its external storage, and the home of the app's preferences.
        /// </summary>
        public static string DataDir { get; set; } = Path.GetFullPath("device-data");

        public static string PackageName { get; set; } = "app";

        /// <summary>
        /// The permissions the app's manifest asks for; null grants every requested permission.
        /// </summary>
        public static IList<string> ManifestPermissions { get; set; }

        /// <summary>
        /// The app's Android resources (res/app/... first, then the libraries' res/...).
        /// </summary>
        public static string ResourceDir { get; set; } = Path.Combine(AppContext.BaseDirectory, "res");

        public static string AssetDir { get; set; } = Path.Combine(AppContext.BaseDirectory, "assets");

        /// <summary>
        /// The phone's settings table (Settings.Secure and Settings.System).
        /// </summary>
        public static Dictionary<string, string> Settings { get; } = new Dictionary<string, string> { { "device_name", "Phone" } };

        /// <summary>
        /// The active network: "wifi", "mobile" or "none".
        /// </summary>
        public static string Network { get; private set; } = "wifi";

        /// <summary>
        /// The WAV file that the phone's microphone hears; null: it hears silence.
        /// </summary>
        public static string Microphone { get; set; }

        #region Processes

        internal static ProcessRecord CurrentProcess => _current.Value ?? getProcess(PackageName);

        internal static void EnterProcess(ProcessRecord process)
        {
            _current.Value = process;
        }

        static ProcessRecord getProcess(string name)
        {
            lock (_sync)
            {
                var process = _processes.FirstOrDefault(p => p.Name == name && p.Alive);
                if (process == null)
                {
                    process = new ProcessRecord(name, _nextPid++);
                    _processes.Add(process);
                }
                return process;
            }
        }

        /// <summary>
        /// Ends an emulated process: its services are gone (their clients are told), its receivers
        /// unregistered and its main looper stops. The .NET process goes on.
        /// </summary>
        internal static void KillProcess(int pid)
        {
            ProcessRecord process;
            List<ServiceRecord> services;
            lock (_sync)
            {
                process = _processes.FirstOrDefault(p => p.Pid == pid && p.Alive);
                if (process == null)
                    return;

                process.Alive = false;
                services = _services.Values.Where(s => s.Process == process).ToList();
                foreach (var service in services)
                    _services.Remove(service.Type);
                _receivers.RemoveAll(r => r.Looper.Process == process);
            }

            Log.Info("ActivityManager", $"Process {process.Name} (pid {pid}) has died");
            foreach (var service in services)
            {
                foreach (var connection in service.Connections)
                    connection.Looper.Post(() => connection.Connection.OnServiceDisconnected(service.Component));
            }
            process.MainLooper.Quit();
        }

        /// <summary>
        /// An exception escaped a callback on a looper: it is printed and handed to the app's handlers.
        /// </summary>
        internal static void ReportUncaught(Exception e, string threadName)
        {
            Log.Error("AndroidRuntime", $"FATAL EXCEPTION: {threadName}{System.Environment.NewLine}{e}");
            try
            {
                var args = new RaiseThrowableEventArgs(e);
                AndroidEnvironment.Raise(args);
                if (!args.Handled)
                    Java.Lang.Thread.DefaultUncaughtExceptionHandler?.UncaughtException(new Java.Lang.Thread(threadName), e as Java.Lang.Throwable ?? new Java.Lang.Throwable(e.Message, e));
            }
            catch (Exception inner)
            {
                Log.Error("AndroidRuntime", "Uncaught exception handler failed: " + inner);
            }
        }

        /// <summary>
        /// The types of the loaded assemblies that use this stand-in (the app and its libraries).
        /// </summary>
        internal static IEnumerable<Type> AppTypes()
        {
            var android = typeof(DeviceHost).Assembly.GetName().Name;
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic || !assembly.GetReferencedAssemblies().Any(a => a.Name == android))
                    continue;

                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var type in types)
                    yield return type;
            }
        }

        #endregion

        #region Activities

        /// <summary>
        /// The activities on the screen, the latest last.
        /// </summary>
        public static Activity[] Activities
        {
            get { lock (_sync) return _activities.ToArray(); }
        }

        /// <summary>
        /// Starts the activity as the launcher does, and waits until it has run OnCreate, OnStart and
        /// OnResume.
        /// </summary>
        public static void Launch(Type activityType)
        {
            var intent = new Intent(Application.Context, activityType).AddFlags(ActivityFlags.NewTask);
            getProcess(PackageName).MainLooper.Run(() => startActivity(intent), WaitLimit);
        }

        internal static void StartActivity(Context from, Intent intent)
        {
            if (!(from is Activity) && (intent.Flags & ActivityFlags.NewTask) == 0)
                throw new AndroidRuntimeException("Calling startActivity() from outside of an Activity context requires the FLAG_ACTIVITY_NEW_TASK flag.");

            getProcess(PackageName).MainLooper.Post(() => startActivity(intent));
        }

        /// <summary>
        /// A SingleTop activity that runs already gets OnNewIntent; otherwise a new one is created.
        /// </summary>
        static void startActivity(Intent intent)
        {
            if (intent.Component == null)
            {
                Log.Warn("ActivityTaskManager", "No activity found to handle " + intent.Action);
                return;
            }

            var singleTop = intent.Component.GetCustomAttribute<ActivityAttribute>()?.LaunchMode == LaunchMode.SingleTop;
            Activity running;
            lock (_sync)
                running = _activities.FirstOrDefault(a => a.GetType() == intent.Component);
            if (singleTop && running != null)
            {
                running.OnNewIntent(intent);
                return;
            }

            var activity = (Activity)Activator.CreateInstance(intent.Component, true);
            activity.Intent = intent;
            lock (_sync)
                _activities.Add(activity);
            activity.OnCreate(null);
            activity.OnStart();
            activity.OnResume();
        }

        internal static void FinishActivity(Activity activity)
        {
            lock (_sync)
            {
                if (!_activities.Remove(activity))
                    return;
            }
            getProcess(PackageName).MainLooper.Post(() => destroy(activity));
        }

        static void destroy(Activity activity)
        {
            activity.OnPause();
            activity.OnStop();
            activity.OnDestroy();
        }

        /// <summary>
        /// As a user tapping Allow for each permission the manifest asks for (Deny for the others).
        /// </summary>
        internal static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            var looper = Looper.MyLooper() ?? CurrentProcess.MainLooper;
            looper.Post(() =>
            {
                var results = new Permission[permissions.Length];
                for (int i = 0; i < permissions.Length; i++)
                {
                    bool granted = ManifestPermissions == null || ManifestPermissions.Contains(permissions[i]);
                    if (granted)
                    {
                        lock (_sync)
                            _granted.Add(permissions[i]);
                    }
                    results[i] = granted ? Permission.Granted : Permission.Denied;
                    Log.Info("PermissionController", (granted ? "Allowed " : "Denied ") + permissions[i]);
                }
                activity.OnRequestPermissionsResult(requestCode, permissions, results);
            });
        }

        internal static bool IsGranted(string permission)
        {
            lock (_sync)
                return _granted.Contains(permission);
        }

        #endregion

        #region Services

        /// <summary>
        /// Creates the service if needed (OnCreate), then runs OnStartCommand, on its process's looper.
        /// </summary>
        internal static ComponentName StartService(Intent intent)
        {
            var record = getService(intent.Component);
            int startId;
            lock (_sync)
            {
                record.Started = true;
                startId = ++record.LastStartId;
            }
            record.Process.MainLooper.Post(() => record.Instance.OnStartCommand(intent, 0, startId));
            return record.Component;
        }

        /// <summary>
        /// Creates the service if needed, asks OnBind once, and hands its binder to
        /// conn.OnServiceConnected on the caller's looper.
        /// </summary>
        internal static bool BindService(Intent intent, IServiceConnection conn)
        {
            var record = getService(intent.Component);
            var client = Looper.MyLooper() ?? CurrentProcess.MainLooper;
            lock (_sync)
                record.Connections.Add((conn, client));

            record.Process.MainLooper.Post(() =>
            {
                if (!record.Bound)
                {
                    record.Binder = record.Instance.OnBind(intent);
                    record.Bound = true;
                }
                var binder = record.Binder;
                if (binder != null)
                    client.Post(() => conn.OnServiceConnected(record.Component, binder));
            });
            return true;
        }

        internal static void UnbindService(IServiceConnection conn)
        {
            ServiceRecord record;
            lock (_sync)
            {
                record = _services.Values.FirstOrDefault(s => s.Connections.Any(c => c.Connection == conn));
                if (record == null)
                    return;
                record.Connections.RemoveAll(c => c.Connection == conn);
            }
            stopIfIdle(record);
        }

        internal static void StopSelf(Service service)
        {
            ServiceRecord record;
            lock (_sync)
            {
                record = _services.Values.FirstOrDefault(s => s.Instance == service);
                if (record == null)
                    return;
                record.Started = false;
            }
            stopIfIdle(record);
        }

        static ServiceRecord getService(Type type)
        {
            lock (_sync)
            {
                if (_services.TryGetValue(type, out var record))
                    return record;

                var processName = type.GetCustomAttribute<ServiceAttribute>()?.Process;
                if (processName == null)
                    processName = PackageName;
                else if (processName.StartsWith(":"))
                    processName = PackageName + processName;

                record = new ServiceRecord(type, getProcess(processName), new ComponentName(PackageName, Java.Lang.Class.FromType(type).Name));
                _services.Add(type, record);
                record.Process.MainLooper.Post(() =>
                {
                    record.Instance = (Service)Activator.CreateInstance(type, true);
                    record.Instance.OnCreate();
                });
                return record;
            }
        }

        /// <summary>
        /// A service neither started nor bound is destroyed; its foreground notification goes with it.
        /// </summary>
        static void stopIfIdle(ServiceRecord record)
        {
            lock (_sync)
            {
                if (record.Started || record.Connections.Count > 0 || !_services.Remove(record.Type))
                    return;
            }
            record.Process.MainLooper.Post(() =>
            {
                record.Instance.OnDestroy();
                record.Instance.StopForeground(true);
            });
        }

        #endregion

        #region Broadcasts

        internal static Intent RegisterReceiver(Context context, BroadcastReceiver receiver, IntentFilter filter)
        {
            var record = new ReceiverRecord(receiver, filter, context, Looper.MyLooper() ?? CurrentProcess.MainLooper);
            Intent sticky;
            lock (_sync)
            {
                if (receiver != null)
                    _receivers.Add(record);
                sticky = _sticky.Values.FirstOrDefault(i => filter.HasAction(i.Action));
            }
            if (sticky != null && receiver != null)
                record.Deliver(sticky);
            return sticky;
        }

        internal static void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (_sync)
                _receivers.RemoveAll(r => r.Receiver == receiver);
        }

        /// <summary>
        /// Delivers the intent to the registered receivers whose filter has its action, and to new
        /// instances of the receivers declared for it ([BroadcastReceiver] with [IntentFilter]).
        /// </summary>
        public static void SendBroadcast(Intent intent)
        {
            SendBroadcast(intent, Result.Ok);
        }

        internal static void SendBroadcast(Intent intent, Result code)
        {
            List<ReceiverRecord> registered;
            lock (_sync)
                registered = _receivers.Where(r => r.Filter.HasAction(intent.Action)).ToList();
            foreach (var record in registered)
                record.Deliver(intent, code);

            var declared = AppTypes().Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t) && !t.IsAbstract
                && t.GetCustomAttribute<BroadcastReceiverAttribute>() != null
                && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action)));
            foreach (var type in declared)
            {
                getProcess(PackageName).MainLooper.Post(() =>
                    ((BroadcastReceiver)Activator.CreateInstance(type, true)).OnReceive(Application.Context, intent));
            }
        }

        /// <summary>
        /// Keeps the intent as the sticky one of its action and sends it.
        /// </summary>
        public static void SendStickyBroadcast(Intent intent)
        {
            lock (_sync)
                _sticky[intent.Action] = intent;
            SendBroadcast(intent);
        }

        /// <summary>
        /// Sets the device's network and sends the (sticky) CONNECTIVITY_CHANGE broadcast.
        /// </summary>
        public static void SetNetwork(string network)
        {
            Network = network;
            var intent = new Intent("android.net.conn.CONNECTIVITY_CHANGE");
            lock (_sync)
                _sticky[intent.Action] = intent;
            SendBroadcast(intent);
        }

        #endregion

        #region Notifications

        internal static void CreateNotificationChannel(string id)
        {
            lock (_sync)
                _channels.Add(id);
        }

        /// <summary>
        /// Prints "Notification id: title | text | subtext"; a notification on a channel that was
        /// never created is dropped with an error, as on Android 8 and later.
        /// </summary>
        internal static void Notify(int id, Notification notification, string tag = null)
        {
            lock (_sync)
            {
                if (notification.ChannelId == null || !_channels.Contains(notification.ChannelId))
                {
                    Log.Error("NotificationService", $"No Channel found for pkg={PackageName}, channelId={notification.ChannelId}, id={id}");
                    return;
                }
                _shown.Add(tag + "/" + id);
            }

            var line = $"Notification {id}: {notification.Title} | {notification.Text}";
            if (!string.IsNullOrEmpty(notification.SubText))
                line += " | " + notification.SubText;
            Console.WriteLine(line);
        }

        internal static void CancelNotification(int id, string tag = null)
        {
            lock (_sync)
            {
                if (!_shown.Remove(tag + "/" + id))
                    return;
            }
            Console.WriteLine($"Notification {id} removed");
        }

        internal static void CancelAllNotifications()
        {
            List<string> shown;
            lock (_sync)
            {
                shown = _shown.ToList();
                _shown.Clear();
            }
            foreach (var key in shown)
                Console.WriteLine($"Notification {key.Substring(key.IndexOf('/') + 1)} removed");
        }

        #endregion

        /// <summary>
        /// Stops what runs: the activities (OnPause, OnStop, OnDestroy), then the services (OnDestroy),
        /// then the processes. Waits for each step, at most 30 seconds.
        /// </summary>
        public static void Shutdown()
        {
            List<Activity> activities;
            lock (_sync)
            {
                activities = _activities.ToList();
                _activities.Clear();
            }
            foreach (var activity in activities)
                getProcess(PackageName).MainLooper.Run(() => destroy(activity), WaitLimit);

            List<ServiceRecord> services;
            lock (_sync)
            {
                services = _services.Values.ToList();
                _services.Clear();
            }
            foreach (var service in services)
                service.Process.MainLooper.Run(() => service.Instance?.OnDestroy(), WaitLimit);

            List<ProcessRecord> processes;
            lock (_sync)
            {
                processes = _processes.Where(p => p.Alive).ToList();
                _processes.Clear();
                _receivers.Clear();
                _sticky.Clear();
                _granted.Clear();
                _channels.Clear();
                _shown.Clear();
            }
            foreach (var process in processes)
            {
                process.Alive = false;
                process.MainLooper.Quit();
            }
        }
    }
}
