/*
 * Hosts the kernel in an Android service and keeps bound clients informed about it. OnCreate
 * installs exception logging and the Android platform hooks, stores the concrete subclass's Java
 * class name in shared preferences, creates the notification channels, and subscribes to
 * bootloader and message-manager events. OnStartCommand runs the subclass's StartKernel on a new
 * thread only while the bootloader is stopped. Bootloader events then update the foreground
 * notification and broadcast the state and login credentials through the shared OzMessageManager,
 * which also answers client requests. Credentials are kept in a serialized config file under the
 * data directory, which is refreshed when the boot completes and on each network change.
 */
using Android.App;
using System;
using System.IO;
using Android.Content;
using Android.OS;
using Android.Graphics;
using Android.Runtime;
using AndroidX.Core.App;
using System.Threading;
using System.Text;
using Android.Media;
using Ozeki.Platform.Ext.Android;

namespace Ozeki.Droid
{
    [Service]
    public abstract class OzKernelService : Service
    {
        public const string LOG_TAG = "Ozeki_KernelService";

        /// <summary>
        /// Names the shared-preferences file, and is also reused as the notification category
        /// string in getNotificationBuilder.
        /// </summary>
        private const string PREF_NAME_SERVICE = "service";
        private const string PREF_KEY_CLASS_NAME_KERNEL_SERVICE = "kernel_service_class_name";
        private const string FILE_NAME_SERVICE_CONFIG = "AndroidServiceConfig";

        /// <summary>
        /// One id serves both the "Starting..." notification passed to StartForeground and the
        /// later running notification passed to Notify, so the second replaces the first and
        /// cancelNotification removes whichever is shown.
        /// </summary>
        private const int NOTIF_ID_SERVICE_STATUS = 2;
        private const string NOTIF_CHANNEL_ID_SERVICE_STATUS = "OzekiNotifChannel_ServiceStatus";

        /// <summary>
        /// Inherited class needs to define this 
        /// </summary>
        protected abstract Type StarterActivityType { get; }
        /// <summary>
        /// Inherited class needs to define this
        /// This method will be called async 
        /// </summary>
        protected abstract void StartKernel();

        #region Service events and event handlers
        /// <summary>
        /// When a subclass returns false, neither status notification is built and StartForeground
        /// is never called.
        /// </summary>
        protected virtual bool RunInForeground => true;

        private void bootLoader_OnStartRequested(object sender, EventArgs e)
        {
            _messageManager.SendBootloaderState(BootLoader.BootLoaderState.StartInProgress);
        }
        /// <summary>
        /// The network handlers are attached only after the boot completes, and before
        /// updateServiceConfig runs, which may reset the admin password. Once the notification has
        /// been refreshed, the Started state and the credentials go to all registered clients,
        /// because no ReplyTo is given.
        /// </summary>
        private void bootLoader_OnStartCompleted(object sender, EventArgs e)
        {
            OzFrameworkAndroid.GetSelfGeneratedCaCertificate();
            wireUpNetworkChangedListenerEvents();
            var serviceConfig = updateServiceConfig();

            showNotification_ServiceRunning(serviceConfig.UserName, serviceConfig.DefaultPassword, getWebserverUrl());

            OzLog.Debug(LOG_TAG, "Bootloader start completed");

            _messageManager.SendBootloaderState(BootLoader.BootLoaderState.Started);
            _messageManager.SendLoginCredentials(serviceConfig);
        }
        private void bootLoader_OnStopRequested(object sender, EventArgs e)
        {
            _messageManager.SendBootloaderState(BootLoader.BootLoaderState.StopInProgress);
        }
        /// <summary>
        /// Detaches the network handlers, so a connectivity change after the kernel halts no longer
        /// rewrites the config or the notification.
        /// </summary>
        private void bootLoader_OnExecutionHalted(object sender, EventArgs e)
        {
            OzLog.Debug(LOG_TAG, "Bootloader stop completed");
            wireDownNetworkChangedListenerEvents();
            _messageManager.SendBootloaderState(BootLoader.BootLoaderState.Stopped);
        }
        /// <summary>
        /// BootLoader's events are static, so each subscription here must be matched by
        /// wireDownBootloaderEvents; otherwise handlers from a destroyed service instance would
        /// keep firing.
        /// </summary>
        private void wireUpBootloaderEvents()
        {
            BootLoader.OnStartRequested += bootLoader_OnStartRequested;
            BootLoader.OnStartCompleted += bootLoader_OnStartCompleted;
            BootLoader.OnStopRequested += bootLoader_OnStopRequested;
            BootLoader.OnExecutionHalted += bootLoader_OnExecutionHalted;
        }
        private void wireDownBootloaderEvents()
        {
            BootLoader.OnStartRequested -= bootLoader_OnStartRequested;
            BootLoader.OnStartCompleted -= bootLoader_OnStartCompleted;
            BootLoader.OnStopRequested -= bootLoader_OnStopRequested;
            BootLoader.OnExecutionHalted -= bootLoader_OnExecutionHalted;
        }

        #endregion Service events and event handlers

        #region Static methods

        /// <summary>
        /// Call this to obtain the service class, which was configured during the OnCreate of the service
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public static Java.Lang.Class GetServiceClass(Context context)
        {
            // Reads back the class name that initServicePreferences stored, and returns null if no
            // service instance has run OnCreate yet.
            return getClass(context, PREF_KEY_CLASS_NAME_KERNEL_SERVICE);
        }

        /// <summary>
        /// Returns null when the preference key is missing or when Class.ForName throws because the
        /// stored name cannot be resolved.
        /// </summary>
        private static Java.Lang.Class getClass(Context context, string preferenceKey)
        {
            var preferences = context.GetSharedPreferences(PREF_NAME_SERVICE, FileCreationMode.Private);
            var serviceClassName = preferences.GetString(preferenceKey, null);
            if (serviceClassName == null) 
                return null;

            try
            {
                return Java.Lang.Class.ForName(serviceClassName);
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        #endregion Static methods

        #region Private members and methods

        private void initServicePreferences()
        {
            var editor = this.GetSharedPreferences(PREF_NAME_SERVICE, FileCreationMode.Private).Edit();
            
            // GetType yields the concrete subclass rather than OzKernelService, so GetServiceClass
            // later finds the real service to start or bind.
            var thisType = GetType();
            editor.PutString(PREF_KEY_CLASS_NAME_KERNEL_SERVICE, Java.Lang.Class.FromType(thisType).Name);

            // Apply writes the preference asynchronously and does not report failure.
            editor.Apply();
        }
        private void startKernelAsync()
        {
            // StartKernel runs on a dedicated thread so that OnStartCommand, called on the
            // service's main thread, returns without waiting for the kernel to boot.
            var threadStart = new ThreadStart(StartKernel);
            new Thread(threadStart).Start();
        }
        private void stopKernel()
        {
            // A failure in BootLoader.Stop is only logged, so the process is still terminated
            // afterwards.
            try
            {
                BootLoader.Stop();
            }
            catch (System.Exception ex)
            {
                OzUncaughtExceptionHandler.LogExceptions(ex);
            }
            // Kills the whole app process, not only this service.
            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
        }

        private void messageManager_OnLoginCredentialsRequested(object sender, Message e)
        {
            // Returns without replying while the config file does not exist yet, that is before
            // the first completed boot has written it.
            var cred = readServiceConfig();
            if (cred == null) 
                return;

            // Replies only to the requesting client through ReplyTo, not to every registered
            // client.
            _messageManager.SendLoginCredentials(cred, e.ReplyTo);
        }
        private void messageManager_OnBootloaderStateRequested(object sender, Message e)
        {
            // Sends the current BootState to the requester alone.
            _messageManager.SendBootloaderState(BootLoader.BootState, e.ReplyTo);
        }
        private void messageManager_OnEmbeddedBrowserOpenRequested(object sender, EventArgs e)
        {
            var chatGuiUrl = GetChatGuiUrl();

            // NewTask is needed because the activity is started from the application context,
            // outside any existing activity task.
            Intent intent = new Intent(Android.App.Application.Context, typeof(OzBrowserActivity));
            intent.PutExtra("url", chatGuiUrl);
            intent.AddFlags(ActivityFlags.NewTask);
            Android.App.Application.Context.StartActivity(intent);
        }
        private void messageManager_OnActivityStateModified(object sender, OzActivityState e)
        {
            OzFeatureAndroid.Instance.CallOnActivityStateModified(e);
        }
        private void messageManager_OnBrowserNotification(object sender, string e)
        {
            OzFeatureAndroid.Instance.CallOnBrowserNotification(e);
        }
        private void messageManager_OnUnknownMessage(object sender, Message e)
        {
            // Message codes that OzMessageManager does not recognise are passed to the feature
            // layer with their what code and data bundle.
            OzFeatureAndroid.Instance.ProcessMessage(e.What, e.Data);
        }

        private void wireUpMessageManagerEvents()
        {
            _messageManager.OnBootloaderStateRequested += messageManager_OnBootloaderStateRequested;
            _messageManager.OnLoginCredentialsRequested += messageManager_OnLoginCredentialsRequested;
            _messageManager.OnEmbeddedBrowserOpenRequested += messageManager_OnEmbeddedBrowserOpenRequested;
            _messageManager.OnActivityStateModified += messageManager_OnActivityStateModified;
            _messageManager.OnBrowserNotification += messageManager_OnBrowserNotification;
            _messageManager.OnUnknownMessage += messageManager_OnUnknownMessage;
        }
        private void wireDownMessageManagerEvents()
        {
            _messageManager.OnBootloaderStateRequested -= messageManager_OnBootloaderStateRequested;
            _messageManager.OnLoginCredentialsRequested -= messageManager_OnLoginCredentialsRequested;
            _messageManager.OnEmbeddedBrowserOpenRequested -= messageManager_OnEmbeddedBrowserOpenRequested;
            _messageManager.OnActivityStateModified -= messageManager_OnActivityStateModified;
            _messageManager.OnBrowserNotification -= messageManager_OnBrowserNotification;
            _messageManager.OnUnknownMessage -= messageManager_OnUnknownMessage;
        }

        private void logRuntimeInfo()
        {
            // Gathers device-wide memory figures and this process's importance and trim level,
            // then logs both; it runs on each start command and on each trim-memory callback.
            ActivityManager actManager = (ActivityManager)GetSystemService(ActivityService);

            ActivityManager.MemoryInfo memInfo = new ActivityManager.MemoryInfo();
            actManager.GetMemoryInfo(memInfo);

            ActivityManager.RunningAppProcessInfo procInfo = new ActivityManager.RunningAppProcessInfo();
            ActivityManager.GetMyMemoryState(procInfo);

            logMemoryInfo(memInfo);
            logProcInfo(procInfo);
        }
        private void logMemoryInfo(ActivityManager.MemoryInfo info)
        {
            // These heap figures come from the Java runtime of the process, not from the .NET
            // managed heap.
            Java.Lang.Runtime rt = Java.Lang.Runtime.GetRuntime();
            StringBuilder sb = new StringBuilder("MemInfo:").
                Append(" Total=").Append(info.TotalMem).
                Append(" Available=").Append(info.AvailMem).
                Append(" isLow=").Append(info.LowMemory).
                Append(" Thresh=").Append(info.Threshold).
                Append(" JavaHeapTotal=").Append(rt.TotalMemory()).
                Append(" JavaHeapFree=").Append(rt.FreeMemory()).
                Append(" JavaHeapMax=").Append(rt.MaxMemory());
            OzLog.Debug(OzFrameworkAndroid.LogCatTag, $"{sb}");
        }
        private void logProcInfo(ActivityManager.RunningAppProcessInfo info)
        {
            StringBuilder sb = new StringBuilder("ProcInfo:").
                Append(" Name=").Append(info.ProcessName).
                Append(" importance=").Append(info.Importance).
                Append(" +code=").Append(info.ImportanceReasonCode).
                Append(" LastTrim=").Append(info.LastTrimLevel).
                Append(" pid=").Append(info.Pid);
            OzLog.Debug(OzFrameworkAndroid.LogCatTag, $"{sb}");
        }
        
        #endregion Private members and methods

        #region Service notification

        /// <summary>
        /// Any connection type (WiFi, Ethernet or mobile) and a disconnect both re-read the
        /// webserver's remote URL into the config, refresh the notification and broadcast the
        /// credentials to all clients.
        /// </summary>
        private void networkWatcher_OnConnected(object sender, EventArgs e)
        {
            var serviceConfig = updateServiceConfig();
            showNotification_ServiceRunning(serviceConfig.UserName, serviceConfig.DefaultPassword, getWebserverUrl());
            _messageManager.SendLoginCredentials(serviceConfig);
        }
        private void networkWatcher_OnDisconnected(object sender, EventArgs e)
        {
            var serviceConfig = updateServiceConfig();
            showNotification_ServiceRunning(serviceConfig.UserName, serviceConfig.DefaultPassword, getWebserverUrl());
            _messageManager.SendLoginCredentials(serviceConfig);
        }
        private void wireUpNetworkChangedListenerEvents()
        {
            OzNetworkWatcher_Android.Watcher.OnWiFiConnected += networkWatcher_OnConnected;
            OzNetworkWatcher_Android.Watcher.OnEthernetConnected += networkWatcher_OnConnected;
            OzNetworkWatcher_Android.Watcher.OnMobileConnected += networkWatcher_OnConnected;
            OzNetworkWatcher_Android.Watcher.OnDisconnected += networkWatcher_OnDisconnected;
        }
        private void wireDownNetworkChangedListenerEvents()
        {
            OzNetworkWatcher_Android.Watcher.OnWiFiConnected -= networkWatcher_OnConnected;
            OzNetworkWatcher_Android.Watcher.OnEthernetConnected -= networkWatcher_OnConnected;
            OzNetworkWatcher_Android.Watcher.OnMobileConnected -= networkWatcher_OnConnected;
            OzNetworkWatcher_Android.Watcher.OnDisconnected -= networkWatcher_OnDisconnected;
        }

        private void showNotification_ServiceStarting()
        {
            // StartForeground promotes the service to a foreground service with the "Starting..."
            // notification.
            if (!RunInForeground)
                return;

            var notification = getNotificationBuilder()
                .SetContentText("Starting...")
                .SetTicker("Starting...")
                .Build();
            StartForeground(NOTIF_ID_SERVICE_STATUS, notification);
        }
        private void showNotification_ServiceRunning(string username, string password, string url)
        {
            if (!RunInForeground)
                return;

            // The password is shown as plain text in the notification body, and the remote URL is
            // shown as the subtext.
            var appName = Resources.GetString(Resource.String.app_name);
            var notification = getNotificationBuilder()
                .SetContentText("Username: " + username + " • Password: " + password)
                .SetTicker($"{appName} is running...") 
                .SetSubText(url)
                .Build();
            _notifManager.Notify(NOTIF_ID_SERVICE_STATUS, notification);
        }

        private NotificationCompat.Builder getNotificationBuilder()
        {
            var notificationIntent = new Intent(Android.App.Application.Context, StarterActivityType);
            // Tapping the notification opens StarterActivityType. With request code 0 and
            // UpdateCurrent, each rebuild updates the same pending intent instead of adding a new
            // one.
            var pendingIntent = PendingIntent.GetActivity(this, 0, notificationIntent, PendingIntentFlags.UpdateCurrent);
            var context = Android.App.Application.Context;
            var appName = Resources.GetString(Resource.String.app_name);
            // Secret visibility keeps the notification off the lock screen, which matters because
            // its text includes the password; SetSilent stops each refresh from making a sound or
            // vibration.
            var builder = new NotificationCompat.Builder(context, NOTIF_CHANNEL_ID_SERVICE_STATUS)
                .SetSmallIcon(Resource.Drawable.OzCubeNotificationIcon)
                .SetLargeIcon(BitmapFactory.DecodeResource(context.Resources, Resource.Mipmap.OzCubeIcon))
                .SetContentTitle(appName)
                .SetColor(new Color(0x4CAF50).ToArgb())
                .SetCategory(PREF_NAME_SERVICE)
                .SetVisibility((int)NotificationVisibility.Secret)
                .SetSilent(true)
                .SetContentIntent(pendingIntent);

            return builder;
        }

        private void createNotificationChannels()
        {
            // The status channel has minimum importance, no badge and no sound, while the chats
            // channel, whose id comes from OzNotificationManager, has high importance.
            var serviceStatusChannel = new NotificationChannel(NOTIF_CHANNEL_ID_SERVICE_STATUS, "Service status", NotificationImportance.Min);
            serviceStatusChannel.SetShowBadge(false);
            serviceStatusChannel.SetSound(null, null); // Silence the notification channel

            _notifManager.CreateNotificationChannel(serviceStatusChannel);
            _notifManager.CreateNotificationChannel(new NotificationChannel(OzNotificationManager.CHANNEL_ID_CHATS, "Chats", NotificationImportance.High));
        }
        private void cancelNotification()
        {
            _notifManager.Cancel(NOTIF_ID_SERVICE_STATUS);
        }

        #endregion Service notification

        #region Service Config

        /// <summary>
        /// The File will hold the same info that is displayed on the notification, so when application is starting,
        /// it can update the text on the notification. Since the application can change the blacklist,
        /// executors and the password.
        /// </summary>
        /// <returns></returns>
        private OzConf_AndroidService updateServiceConfig()
        {
            // Update or create service config to file
            var file = System.IO.Path.Combine(OzFileManager.DataDir, FILE_NAME_SERVICE_CONFIG);

            // With no file, the admin password is reset to a fresh one and a new config is built.
            // With a file, the stored password is kept unless its hash no longer matches the
            // admin's, in which case a fresh password replaces it in both places. In every case
            // the current remote URL is stored and the file is rewritten.
            OzConf_AndroidService? conf;
            var serviceURL = OzWebserverGui.Instance.GetBrowserRemoteURL();
            var admin = OzUserAdmin.Instance;
            // A password is generated on every call but applied only in the two reset branches.
            var newAdminPassword = getNewPassword();

            if (!File.Exists(file))
            {
                OzUserAdmin.UpdateAdminPassword(newAdminPassword);

                conf = new OzConf_AndroidService(serviceURL, admin.Name, newAdminPassword);
            }
            else
            {
                conf = OzSerialize.Load(file) as OzConf_AndroidService; 
                // Compares the md5() hash of the stored plain-text password with the admin's
                // PasswordOnForm. A mismatch means the stored text would no longer match the admin
                // password, so both are reset.
                if (conf.DefaultPassword.md5() != admin.PasswordOnForm)
                {
                    OzUserAdmin.UpdateAdminPassword(newAdminPassword);
                    conf.DefaultPassword = newAdminPassword;
                }
                conf.URL = serviceURL;
            }

            OzSerialize.Save(conf, file);
            return conf;
        }

        /// <summary>
        /// Reads the config without changing it and returns null when the file is absent; it serves
        /// client requests without touching the admin password.
        /// </summary>
        private OzConf_AndroidService? readServiceConfig()
        {
            var file = System.IO.Path.Combine(OzFileManager.DataDir, FILE_NAME_SERVICE_CONFIG);
            if (!File.Exists(file))
                return null;

            return OzSerialize.Load(file) as OzConf_AndroidService;
        }

        /// <summary>
        /// Returns a new 6 character password
        /// </summary>
        /// <returns></returns>
        private static string getNewPassword()
        {
            return OzCommonStrings.RandomPassword(6, 1).ToLowerInvariant();
        }

        private string getWebserverUrl()
        {
            return OzWebserverGui.Instance.GetBrowserRemoteURL();
        }
        public static string GetChatGuiUrl()
        {
            return $"http://127.0.0.1:{OzWebserverGui.Instance.Conf_WebServer.HttpPort}";
        }

        #endregion Service Config

        #region Overrides

        /// <summary>
        /// The service owns this single message manager, and OnBind hands out its Messenger, so
        /// every bound client registers with this one instance.
        /// </summary>
        readonly OzMessageManager _messageManager = new OzMessageManager();
        readonly AndroidX.Core.App.NotificationManagerCompat _notifManager = AndroidX.Core.App.NotificationManagerCompat.From(Android.App.Application.Context);

        public override void OnCreate()
        {
            base.OnCreate();

            OzLog.Debug(LOG_TAG, "OnCreate");

            // The exception hooks are installed before the rest of initialisation, so failures in
            // the later steps get logged.
            System.AppDomain.CurrentDomain.UnhandledException += this.currentDomain_UnhandledException;
            Android.Runtime.AndroidEnvironment.UnhandledExceptionRaiser += this.androidEnvironment_UnhandledExceptionRaiser;
            Java.Lang.Thread.DefaultUncaughtExceptionHandler = new OzUncaughtExceptionHandler();

            // Set the program initializer to Android
            OzProgramInitializer_Android.TakeOver();
            // The feature manager gets this service as its execution context before
            // InitAndroidContext, the preferences, the channels and the event wiring run.
            OzFeatureManager.Instance.ExecutionContext = this;
            OzFrameworkAndroid.InitAndroidContext(this);

            initServicePreferences();
            createNotificationChannels();

            wireUpBootloaderEvents();
            wireUpMessageManagerEvents();
        }

        /// <summary>
        /// Only logs the exception; it leaves Handled as it was, so the runtime's default handling
        /// still applies.
        /// </summary>
        private void androidEnvironment_UnhandledExceptionRaiser(object sender, Android.Runtime.RaiseThrowableEventArgs e)
        {
            OzLog.Debug(LOG_TAG, $"Unhandled exception from AndroidEnvironment! handled: {e.Handled}");
            OzUncaughtExceptionHandler.LogExceptions(e.Exception);
        }

        private void currentDomain_UnhandledException(object sender, System.UnhandledExceptionEventArgs e)
        {
            OzLog.Debug(LOG_TAG, $"Unhandled exception from appdomain! terminating: {e.IsTerminating}");
            // ExceptionObject is not always an Exception, and only Exception instances are logged.
            var exception = e.ExceptionObject as System.Exception;
            if (exception != null)
                OzUncaughtExceptionHandler.LogExceptions(exception);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            OzLog.Debug(LOG_TAG, "OnDestroy");
            // The kernel stops while the bootloader events are still wired, so clients hear it.
            stopKernel();
            OzFrameworkAndroid.UnregisterBroadcastReceiver(OzNetworkWatcher_Android.Watcher);
            wireDownMessageManagerEvents();
            wireDownBootloaderEvents();
            cancelNotification();
        }

        /// <summary>
        /// StickyCompatibility asks Android to restart the service after the system kills it. That
        /// restart delivers another start command, which then boots the kernel again if the
        /// bootloader is stopped.
        /// </summary>
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            OzLog.Debug(LOG_TAG, $"OnStartCommand, flags: {flags}, startId: {startId}");
            logRuntimeInfo();
            // A second start command (a relaunch, or the boot receiver) finds the kernel running.
            if (BootLoader.BootState != BootLoader.BootLoaderState.Stopped)
                return StartCommandResult.StickyCompatibility;
            // startKernelAsync returns at once, so the "Starting..." notification appears while
            // the kernel is still booting on its own thread.
            startKernelAsync();
            showNotification_ServiceStarting();
            return StartCommandResult.StickyCompatibility;
        }

        public override IBinder? OnBind(Intent? intent)
        {
            // Every bind, whatever its intent, receives the binder of the same Messenger.
            return _messageManager.Bind(intent);
        }

        public override void OnTrimMemory([GeneratedEnum] TrimMemory level)
        {
            // Only logs and records memory figures; nothing is released in response to the trim
            // level.
            OzLog.Debug(LOG_TAG, $"OnTrimMemory, level: {level}. The os wants us to decrease our memory usage... too bad that we don't bother.");
            logRuntimeInfo();
        }

        #endregion Overrides
    }
}
