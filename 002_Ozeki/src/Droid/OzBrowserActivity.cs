using Android.App;
using Android.Content;
using Android.OS;

namespace Ozeki.Droid
{
    /// <summary>
    /// Shows the web GUI at the URL given in the "url" extra, and tells the kernel service when it
    /// is shown, hidden or closed.
    /// </summary>
    [Activity(Label = "@string/app_name")]
    public class OzBrowserActivity : Activity
    {
        private const string LOG_TAG = "Ozeki_BrowserActivity";

        private OzKernelServiceConnection _serviceConnection;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            OzLog.Info(LOG_TAG, "Opening " + Intent.GetStringExtra("url"));

            _serviceConnection = new OzKernelServiceConnection();
            var serviceClass = OzKernelService.GetServiceClass(this);
            if (serviceClass != null)
                BindService(new Intent(this, serviceClass), _serviceConnection, Bind.AutoCreate);
        }

        protected override void OnResume()
        {
            base.OnResume();
            _serviceConnection.SendMessage_ActivityStateModified(OzActivityState.Resumed);
        }

        protected override void OnPause()
        {
            _serviceConnection.SendMessage_ActivityStateModified(OzActivityState.Paused);
            base.OnPause();
        }

        protected override void OnDestroy()
        {
            _serviceConnection.SendMessage_ActivityStateModified(OzActivityState.Destroyed);
            if (_serviceConnection.IsBound)
                UnbindService(_serviceConnection);
            base.OnDestroy();
        }
    }
}
