/*
 * Acts as the client side of the bound-service messaging: it is the IServiceConnection given to a
 * bind call. Once OnServiceConnected wraps the returned binder in a Messenger, the SendMessage_
 * helpers post OzMessageManager request codes. Each message has ReplyTo set to this object's own
 * Messenger, so the service can answer. Replies arrive in handleMessage, which reads the JSON
 * string under the "data" key as login credentials or a bootloader state and raises the matching
 * event. Sends are dropped while not bound, and OnConnected and OnDisconnected report changes in
 * binding.
 */
using Android.Content;
using Android.OS;
using System;

namespace Ozeki.Droid
{
    /// <summary>
    /// Defines callbacks for service binding
    /// </summary>
    internal class OzKernelServiceConnection : Java.Lang.Object,
                                               IServiceConnection
    {
        private const string LOG_TAG = "Ozeki_KernelServiceConnection";

        /// <summary>
        /// This flag gates every send; it is set only between OnServiceConnected and
        /// OnServiceDisconnected.
        /// </summary>
        private bool _bound;
        private Messenger _mService;
        /// <summary>
        /// This local endpoint is attached as ReplyTo on every outgoing message, and its handler
        /// receives the service's replies and broadcasts.
        /// </summary>
        private Messenger _mMessenger;

        public OzKernelServiceConnection() 
        {
            // Setup the messenger which is used to register as client
            var handler = new Handler(handleMessage);
            _mMessenger = new Messenger(handler);
        }

        public void OnServiceConnected(ComponentName name, IBinder service)
        {
            // Wraps the binder the service returned from OnBind, which is the message manager's
            // Messenger.
            _mService = new Messenger(service);
            _bound = true;
            callOnConnected();
        }

        #region Service connected event

        public event EventHandler? OnConnected;

        private void callOnConnected()
        {
            // Raised with null event arguments, so handlers must not read the args.
            OnConnected?.Invoke(this, null);
        }

        #endregion Service connected event

        /// <summary>
        /// Android calls this when the connection to the service is lost; the bound flag is cleared
        /// first so any send from a handler is ignored.
        /// </summary>
        public void OnServiceDisconnected(ComponentName name)
        {
            _bound = false;
            _mService = null;
            callOnDisconnected();
        }

        #region Service disconnected event

        public bool IsBound => _bound;

        public event EventHandler? OnDisconnected;

        private void callOnDisconnected()
        {
            OnDisconnected?.Invoke(this, null);
        }

        #endregion Service disconnected event

        private void handleMessage(Message msg)
        {
            OzLog.Debug(LOG_TAG, $"Message received from service, what: {OzMessageManager.WhatToString(msg.What)}");

            // Only the two reply codes are handled, and any other code is logged and ignored.
            switch (msg.What)
            {
                case OzMessageManager.MSG_LOGIN_CREDENTIALS:
                    handleMessageLoginCredentials(msg);
                    break;
                case OzMessageManager.MSG_BOOTLOADER_STATE:
                    handleMessageBootloaderState(msg);
                    break;
            }
        }

        #region Login credential update event

        public event EventHandler<OzConf_AndroidService>? OnLoginCredentialsChanged;

        /// <summary>
        /// A missing "data" string or a failed deserialization is swallowed, and no event is
        /// raised.
        /// </summary>
        private void handleMessageLoginCredentials(Message msg)
        {
            try
            {
                var jsonString = msg.Data.GetString("data");
                var credentials = OzSerialize.Deserialize<OzConf_AndroidService>(jsonString);
                OnLoginCredentialsChanged?.Invoke(this, credentials);
            }
            catch (Exception) { }
        }

        #endregion Login credential update event

        #region Bootloader state update event

        public event EventHandler<BootLoader.BootLoaderState>? OnBootloaderStateChanged;

        private void handleMessageBootloaderState(Message msg)
        {
            try
            {
                var jsonString = msg.Data.GetString("data");
                var state = OzSerialize.Deserialize<BootLoader.BootLoaderState>(jsonString);
                OnBootloaderStateChanged?.Invoke(this, state);
            }
            catch (Exception) { }
        }

        #endregion Bootloader state update event

        #region Sending messages to the Service

        public void SendMessage_RegisterClient() { SendMessage(OzMessageManager.MSG_REGISTER_CLIENT); }
        public void SendMessage_UnregisterClient() { SendMessage(OzMessageManager.MSG_UNREGISTER_CLIENT); }
        public void SendMessage_GetBootloaderState() { SendMessage(OzMessageManager.MSG_GET_BOOTLOADER_STATE); }
        public void SendMessage_GetLoginCredentials() { SendMessage(OzMessageManager.MSG_GET_LOGIN_CREDENTIALS); }
        public void SendMessage_OpenEmbeddedBrowser() { SendMessage(OzMessageManager.MSG_OPEN_EMBEDDED_BROWSER); }
        public void SendMessage_BrowserNotification(string message)
        {
            var dataBundle = new Bundle();
            dataBundle.PutString("data", message);
            SendMessage(OzMessageManager.MSG_BROWSER_NOTIFICATION, dataBundle);
        }

        /// <summary>
        /// The enum is sent as its name, and the service parses it back with Enum.TryParse.
        /// </summary>
        public void SendMessage_ActivityStateModified(OzActivityState activityState)
        {
            var dataBundle = new Bundle();
            dataBundle.PutString("data", activityState.ToString());
            SendMessage(OzMessageManager.MSG_ACTIVITY_STATE_MODIFIED, dataBundle);
        }

        /// <summary>
        /// Without a binding nothing is sent. A RemoteException, raised when the service side has
        /// gone away, is swallowed, so the caller gets no sign of failure.
        /// </summary>
        public void SendMessage(int what, Bundle data=null)
        {
            if (!_bound) 
                return;

            // Message.Obtain takes the message from Android's pool instead of allocating a new
            // one.
            var msg = Message.Obtain(null, what);
            msg.ReplyTo = _mMessenger;
            if (data != null)
                msg.Data = data;

            try { _mService.Send(msg); } catch (RemoteException) { }
        }

        #endregion Sending messages to the Service
    }
}
