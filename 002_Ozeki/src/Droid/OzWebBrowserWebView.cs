/*
 * Implements the browser-window interface on Android by starting an activity that loads the
 * requested URL. Initialize subscribes to OzFeatureAndroid, after which activity lifecycle changes
 * update IsBrowserWindowActive. Browser notifications are decoded into OzBCM messages and raised
 * as OnBrowserCallback. Dispose removes both subscriptions, so Initialize must run first for any
 * events to arrive.
 */
using System;
using Android.Content;

namespace Ozeki.Droid
{
    class OzWebBrowserWebView : IOzBrowserWindow, IDisposable
    {
        /// <summary>
        /// It is false until the first Resumed state is reported.
        /// </summary>
        public bool IsBrowserWindowActive { get; private set; }

        public OzBrowserWindowDescription DefaultWindow { get; private set; }

        public event EventHandler<OzEventArgs<string>> OnNavigatingTo;
        public event EventHandler<OzEventArgs<string>> OnPageLoadError;
        public event EventHandler<OzEventArgs<string>> OnHTMLElementClicked;
        public event EventHandler<OzEventArgs<OzBCM>> OnBrowserCallback;
        public event EventHandler<OzEventArgs<OzBrowserWindowDescription>> OnWindowPositionOrSizeChanged;
        public event EventHandler<OzEventArgs<OzBrowserWindowDescription>> OnWindowClosed;
        public event EventHandler<OzEventArgs<OzBrowserWindowDescription>> OnWindowActivated;

        public void Initialize()
        {
            OzFeatureAndroid.Instance.OnBrowserNotification += featureAndroid_OnBrowserNotification;
            OzFeatureAndroid.Instance.OnActivityStateModified += featureAndroid_OnActivityStateModified;
        }

        private void featureAndroid_OnBrowserNotification(object sender, string encodedMessage)
        {
            // A message that fails to decode is logged and dropped, so subscribers never see it.
            var bcm = OzBCM.Decode(encodedMessage) as OzBCM;
            if (bcm == null)
            {
                OzLog.Error(OzFrameworkAndroid.LogCatTag, "Failed to decode BCM: " + encodedMessage);
                return;
            }

            OnBrowserCallback?.Invoke(this, new OzEventArgs<OzBCM>(bcm));
        }

        private void featureAndroid_OnActivityStateModified(object sender, OzActivityState state)
        {
            switch (state)
            {
                case OzActivityState.Resumed:
                    IsBrowserWindowActive = true;
                    break;
                case OzActivityState.Paused:
                // Both paused and destroyed count as inactive; only Resumed marks the window active.
                case OzActivityState.Destroyed:
                    IsBrowserWindowActive = false;
                    break;
                default:
                    OzLog.Error(OzFrameworkAndroid.LogCatTag, "Unknown activity state: " + state.ToString());
                    break;
            }
        }

        /// <summary>
        /// Showing and reloading both start a new activity instance with the description's URL.
        /// </summary>
        public void ShowWindow(OzBrowserWindowDescription desc)
        {
            CreateWindow(desc);
        }

        public void ReloadWindow(OzBrowserWindowDescription desc)
        {
            CreateWindow(desc);
        }

        /// <summary>
        /// The activity is started from the application context rather than an Activity, which
        /// Android only allows with the NewTask flag.
        /// </summary>
        public void CreateWindow(OzBrowserWindowDescription desc)
        {
            var intent = new Intent(Android.App.Application.Context, typeof(OzBrowserActivity));
            intent.PutExtra("url", desc.URL);
            intent.AddFlags(ActivityFlags.NewTask);
            Android.App.Application.Context.StartActivity(intent);
        }

        public void InvokeJS(OzBrowserWindowDescription desc, string js)
        {
            OzLog.Error(OzFrameworkAndroid.LogCatTag, "InvokeJS function is called in class OzWebBrowserWebView but it is not implemented");
        }

        /// <summary>
        /// Only stores the description; no window is opened.
        /// </summary>
        public void SetDefaultWindow(OzBrowserWindowDescription desc)
        {
            DefaultWindow = desc;
        }

        public void Dispose()
        {
            OzFeatureAndroid.Instance.OnBrowserNotification -= featureAndroid_OnBrowserNotification;
            OzFeatureAndroid.Instance.OnActivityStateModified -= featureAndroid_OnActivityStateModified;
        }

        public void HideWindow(OzBrowserWindowDescription desc)
        {
        }

        public void CloseWindow(OzBrowserWindowDescription desc)
        {
        }
    }
}
