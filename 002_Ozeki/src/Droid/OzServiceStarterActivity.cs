/*
 * Starts the product once the app may run: on creation it compares the permissions the app's
 * manifest requests with those already granted, and asks the user only for the missing ones. Once
 * all are granted, by either path, it installs the file paths, runs the subclass hook, starts the
 * kernel service in the foreground and binds to it. On connecting it registers as a client and
 * asks for the bootloader state and the login, whose answers come back as events and are only
 * logged. Destroying the activity unregisters and unbinds, but only if a connection was made and
 * is bound.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Ozeki.Droid
{
    /// <summary>
    /// The app's launcher activity: asks for the permissions that the manifest requests, then
    /// starts the kernel service and binds to it to show its state and the GUI login.
    /// </summary>
    public abstract class OzServiceStarterActivity : Activity
    {
        private const string LOG_TAG = "Ozeki_ServiceStarter";
        /// <summary>
        /// Marks this activity's own permission request, so that results of any other request are
        /// ignored in OnRequestPermissionsResult.
        /// </summary>
        private const int PERMISSION_REQUEST_CODE = 1;

        protected abstract string ProductName { get; }

        protected abstract Type KernelServiceType { get; }

        /// <summary>
        /// Called once the permissions are granted and the file paths are installed.
        /// </summary>
        protected abstract void OnPermissionsGranted2();

        private OzKernelServiceConnection _serviceConnection;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            OzLog.Info(LOG_TAG, ProductName + " is starting");

            // For example, with three requested permissions of which one is already granted,
            // missing holds two and only those two are requested; with none missing the app goes
            // straight on.
            var missing = getRequestedPermissions().Where(p => CheckSelfPermission(p) != Permission.Granted).ToArray();
            if (missing.Length == 0)
                onPermissionsGranted();
            else
                RequestPermissions(missing, PERMISSION_REQUEST_CODE);
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            if (requestCode != PERMISSION_REQUEST_CODE)
                return;

            // The service starts only if every asked permission was granted; a single denial
            // leaves the app stopped with a warning.
            if (grantResults.All(result => result == Permission.Granted))
                onPermissionsGranted();
            else
                OzLog.Warn(LOG_TAG, "Permissions are not granted, " + ProductName + " cannot start");
        }

        private string[] getRequestedPermissions()
        {
            var info = PackageManager.GetPackageInfo(PackageName, PackageInfoFlags.Permissions);
            return info.RequestedPermissions.ToArray();
        }

        private void onPermissionsGranted()
        {
            // OzLog and the settings use the data folder, so the paths are installed first.
            OzFileManager_Android.TakeOver();
            OnPermissionsGranted2();

            var serviceIntent = new Intent(this, KernelServiceType);
            // The same intent is used to start and to bind, so the binding below reaches the
            // service class started here.
            StartForegroundService(serviceIntent);

            _serviceConnection = new OzKernelServiceConnection();
            _serviceConnection.OnConnected += serviceConnection_OnConnected;
            _serviceConnection.OnBootloaderStateChanged += serviceConnection_OnBootloaderStateChanged;
            _serviceConnection.OnLoginCredentialsChanged += serviceConnection_OnLoginCredentialsChanged;
            BindService(serviceIntent, _serviceConnection, Bind.AutoCreate);
        }

        private void serviceConnection_OnConnected(object sender, EventArgs e)
        {
            _serviceConnection.SendMessage_RegisterClient();
            _serviceConnection.SendMessage_GetBootloaderState();
            _serviceConnection.SendMessage_GetLoginCredentials();
        }

        private void serviceConnection_OnBootloaderStateChanged(object sender, BootLoader.BootLoaderState state)
        {
            OzLog.Info(LOG_TAG, ProductName + " service: " + state);
        }

        private void serviceConnection_OnLoginCredentialsChanged(object sender, OzConf_AndroidService credentials)
        {
            OzLog.Info(LOG_TAG, "Username: " + credentials.UserName + " • Password: " + credentials.DefaultPassword + " • " + credentials.URL);
        }

        protected override void OnDestroy()
        {
            // The connection is null when the permissions were never granted, so this check keeps
            // OnDestroy from touching it.
            if (_serviceConnection != null && _serviceConnection.IsBound)
            {
                _serviceConnection.SendMessage_UnregisterClient();
                UnbindService(_serviceConnection);
            }
            base.OnDestroy();
        }
    }
}
