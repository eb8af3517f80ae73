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
        private OzActivityState _state;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            OzLog.Info(LOG_TAG, "Opening " + Intent.GetStringExtra("url"));

            _serviceConnection = new OzKernelServiceConnection();
            // The service connects only after OnResume, so the state is sent again once it has.
            _serviceConnection.OnConnected += (sender, e) => _serviceConnection.SendMessage_ActivityStateModified(_state);
            var serviceClass = OzKernelService.GetServiceClass(this);
            if (serviceClass != null)
                BindService(new Intent(this, serviceClass), _serviceConnection, Bind.AutoCreate);
        }

        protected override void OnResume()
        {
            base.OnResume();
            _state = OzActivityState.Resumed;
            _serviceConnection.SendMessage_ActivityStateModified(_state);
        }

        protected override void OnPause()
        {
            _state = OzActivityState.Paused;
            _serviceConnection.SendMessage_ActivityStateModified(_state);
            base.OnPause();
        }

        protected override void OnDestroy()
        {
            _state = OzActivityState.Destroyed;
            _serviceConnection.SendMessage_ActivityStateModified(_state);
            if (_serviceConnection.IsBound)
                UnbindService(_serviceConnection);
            base.OnDestroy();
        }

        /// <summary>
        /// The page's JavaScript bridge: the page hands the program a browser callback message (an
        /// encoded OzBCM), which goes on to the kernel service.
        /// </summary>
        public void OnBrowserNotification(string encodedMessage)
        {
            _serviceConnection.SendMessage_BrowserNotification(encodedMessage);
        }
    }
}
