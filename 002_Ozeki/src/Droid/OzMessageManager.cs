/*
 * Passes Android Messenger messages between a service and its bound clients. A Handler wraps
 * handleMessage, and the Messenger built on it supplies the binder that Bind returns. Clients
 * register their ReplyTo messenger with code 0 and unregister it with code 1. Other incoming codes
 * are turned into C# events; any payload sits as a string under the bundle key "data". Outgoing
 * replies serialize an object into that same key and go either to one given messenger or to every
 * registered client, and a client whose send throws RemoteException is dropped from the list.
 */
using Android.OS;
using System;
using System.Collections.Generic;
using System.Text;

namespace Ozeki.Droid
{
    /// <summary>
    /// Inspired by: https://stackoverflow.com/questions/2371203/local-service-send-message-to-client-activity
    /// </summary>
    internal class OzMessageManager
    {
        /// <summary>
        /// Tag passed to OzLog for every entry written by this class.
        /// </summary>
        private const string LOG_TAG = "Ozeki_MessageManager";

        // Message codes to be exchanged between the service and any clients
        public const int MSG_REGISTER_CLIENT = 0;
        public const int MSG_UNREGISTER_CLIENT = 1;

        /// <summary>
        /// Request codes a client sends; the service answers them with the matching 20-range codes
        /// through SendBootloaderState and SendLoginCredentials.
        /// </summary>
        public const int MSG_GET_LOGIN_CREDENTIALS = 10;
        public const int MSG_GET_BOOTLOADER_STATE = 11;

        public const int MSG_LOGIN_CREDENTIALS = 20;
        public const int MSG_BOOTLOADER_STATE = 21;

        /// <summary>
        /// Codes 30, 40 and 50 are one-way notifications from a client, with no reply.
        /// </summary>
        public const int MSG_OPEN_EMBEDDED_BROWSER = 30;

        public const int MSG_ACTIVITY_STATE_MODIFIED = 40;

        public const int MSG_BROWSER_NOTIFICATION = 50;

        /// <summary>
        /// Turns a code into its constant name for logging; a code with no constant falls back to
        /// its decimal text, so 99 becomes "99".
        /// </summary>
        public static string WhatToString(int what)
        {
            switch (what)
            {
                case MSG_REGISTER_CLIENT:
                    return "MSG_REGISTER_CLIENT";
                case MSG_UNREGISTER_CLIENT:
                    return "MSG_UNREGISTER_CLIENT";
                case MSG_GET_LOGIN_CREDENTIALS:
                    return "MSG_GET_LOGIN_CREDENTIALS";
                case MSG_GET_BOOTLOADER_STATE:
                    return "MSG_GET_BOOTLOADER_STATE";
                case MSG_LOGIN_CREDENTIALS:
                    return "MSG_LOGIN_CREDENTIALS";
                case MSG_BOOTLOADER_STATE:
                    return "MSG_BOOTLOADER_STATE";
                case MSG_OPEN_EMBEDDED_BROWSER:
                    return "MSG_OPEN_EMBEDDED_BROWSER";
                case MSG_ACTIVITY_STATE_MODIFIED:
                    return "MSG_ACTIVITY_STATE_MODIFIED";
                case MSG_BROWSER_NOTIFICATION:
                    return "MSG_BROWSER_NOTIFICATION";
                default:
                    return what.ToString();
            }
        }

        readonly Messenger _mMessenger; // Target we publish for clients to send messages to IncomingHandler.
        readonly List<Messenger> _mClients; // Keeps track of all current registered clients.

        /// <summary>
        /// The Handler calls handleMessage for each message delivered to the published Messenger;
        /// the list capacity of 1 is only a starting size and grows as clients register.
        /// </summary>
        public OzMessageManager()
        {
            var handler = new Handler(handleMessage);
            _mMessenger = new Messenger(handler);
            _mClients = new List<Messenger>(1);
        }

        /// <summary>
        /// The intent is ignored, so every bind gets the same binder and all clients share one
        /// incoming Messenger.
        /// </summary>
        public IBinder Bind(Android.Content.Intent intent) { return _mMessenger.Binder; }

        /// <summary>
        /// Reply codes such as 20 and 21 have no case here, so they reach OnUnknownMessage like any
        /// other unrecognized code.
        /// </summary>
        public void handleMessage(Message msg)
        {
            OzLog.Debug(LOG_TAG, $"Message received from client, what: {WhatToString(msg.What)}");

            switch (msg.What)
            {
                case MSG_REGISTER_CLIENT:
                    handleMessageRegisterClient(msg);
                    break;
                case MSG_UNREGISTER_CLIENT:
                    handleMessageUnregisterClient(msg);
                    break;
                case MSG_GET_BOOTLOADER_STATE:
                    handleMessageGetBootloaderState(msg);
                    break;
                case MSG_GET_LOGIN_CREDENTIALS:
                    handleMessageGetLoginCredentials(msg);
                    break;
                case MSG_OPEN_EMBEDDED_BROWSER:
                    handleMessageOpenEmbeddedBrowser(msg);
                    break;
                case MSG_ACTIVITY_STATE_MODIFIED:
                    handleMessageActivityStateModified(msg);
                    break;
                case MSG_BROWSER_NOTIFICATION:
                    handleMessageBrowserNotification(msg);
                    break;
                default:
                    handleMessageUnknown(msg);
                    break;
            }
        }

        private void handleMessageRegisterClient(Message msg)
        {
            // No duplicate check is made; a client that registers twice is listed twice and gets
            // each broadcast twice.
            _mClients.Add(msg.ReplyTo);
        }

        private void handleMessageUnregisterClient(Message msg)
        {
            // List.Remove drops only the first matching entry.
            _mClients.Remove(msg.ReplyTo);
        }

        public event EventHandler<Message> OnBootloaderStateRequested;
        private void handleMessageGetBootloaderState(Message msg)
        {
            // The whole message is passed on so a subscriber can answer its sender by giving
            // msg.ReplyTo to SendBootloaderState.
            OnBootloaderStateRequested?.Invoke(this, msg);
        }

        public event EventHandler<Message> OnLoginCredentialsRequested;
        private void handleMessageGetLoginCredentials(Message msg)
        {
            OnLoginCredentialsRequested?.Invoke(this, msg);
        }

        public event EventHandler OnEmbeddedBrowserOpenRequested;
        private void handleMessageOpenEmbeddedBrowser(Message msg)
        {
            // The message carries no payload for this event, so subscribers get no arguments.
            OnEmbeddedBrowserOpenRequested?.Invoke(this, null);
        }

        public event EventHandler<OzActivityState> OnActivityStateModified;
        private void handleMessageActivityStateModified(Message msg)
        {
            string activityStateValue = msg.Data.GetString("data");
            // Enum.TryParse matches member names case-sensitively and also accepts numeric
            // strings; a missing or unmatched value is logged and no event is raised.
            if (!Enum.TryParse(activityStateValue, out OzActivityState activityState))
            {
                OzLog.Error(LOG_TAG, $"Cannot parse activity state: {activityStateValue}");
                return;
            }
            OnActivityStateModified?.Invoke(this, activityState);
        }

        public event EventHandler<string> OnBrowserNotification;
        private void handleMessageBrowserNotification(Message msg)
        {
            // A missing "data" key yields an empty string instead of null.
            string data = msg.Data.GetString("data", "");
            OnBrowserNotification?.Invoke(this, data);
        }

        public event EventHandler<Message> OnUnknownMessage;
        private void handleMessageUnknown(Message msg)
        {
            OnUnknownMessage?.Invoke(this, msg);
        }

        /// <summary>
        /// With replyTo left null, the serialized state is broadcast to every registered client.
        /// </summary>
        public void SendBootloaderState(BootLoader.BootLoaderState bootloaderState, Messenger replyTo = null)
        {
            var str = OzSerialize.Serialize(bootloaderState);
            sendMessage(MSG_BOOTLOADER_STATE, str, replyTo);
        }

        public void SendLoginCredentials(OzConf_AndroidService loginCredentials, Messenger replyTo = null)
        {
            var str = OzSerialize.Serialize(loginCredentials);
            sendMessage(MSG_LOGIN_CREDENTIALS, str, replyTo);
        }

        private void sendMessage(int what, string data, Messenger replyTo = null)
        {
            Bundle dataBundle = new Bundle();
            dataBundle.PutString("data", data);
            // The message has no target Handler, because it is delivered through Messenger.Send.
            Message msg = Message.Obtain(null, what);
            msg.Data = dataBundle;

            // A failed direct send is ignored, and the recipient stays in the client list even if
            // it is registered.
            if (replyTo != null)
            {
                // Send directly to a recipient
                try { replyTo.Send(msg); }
                catch (RemoteException) { }

                return;
            }

            // Send to all clients
            for (int i = _mClients.Count - 1; i >= 0; i--)
            {
                // Each client gets its own copy from Message.Obtain(msg), since one Message
                // instance cannot be queued more than once.
                try { _mClients[i].Send(Message.Obtain(msg)); }
                catch (RemoteException) { _mClients.RemoveAt(i); }
            }
        }

    }
}
