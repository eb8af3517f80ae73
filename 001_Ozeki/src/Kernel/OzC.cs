using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// A connection of the kernel: it is connected and disconnected, takes messages for its
    /// recipients (In) and hands the messages it gets to the kernel (Out_ToEngine).
    /// </summary>
    [DataContract(Namespace = "Ozeki", Name = "OzC")]
    public class OzC : OzManagedItemWithName
    {
        [DataMember(Name = "Config")]
        OzConf_C _config;

        public event EventHandler<OzConnEventArgs> OnConnected;
        public event EventHandler<OzConnEventArgs> OnDisconnected;

        /// <summary>
        /// The settings; a connection without settings gets its default ones.
        /// </summary>
        public OzConf_C Config
        {
            get
            {
                if (_config == null)
                    CreateDefaultConfig();
                return _config;
            }
            set { _config = value; }
        }

        public OzConnectionState ConnectionState { get; private set; }

        public OzLogSource LogSource
        {
            get { return OzLogSource.Create(Name ?? GetType().Name); }
        }

        protected virtual void CreateDefaultConfig()
        {
            Config = new OzConf_C();
        }

        /// <summary>
        /// Connects, unless connected already. A failure is logged and leaves the connection in
        /// the ERROR state.
        /// </summary>
        public void Connect()
        {
            if (ConnectionState == OzConnectionState.CONNECTED)
                return;
            try
            {
                PerformConnect();
            }
            catch (Exception ex)
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Connecting failed: " + ex.Message);
                ConnectionState = OzConnectionState.ERROR;
            }
        }

        /// <summary>
        /// Does the connecting, and calls CallOnConnected or CallOnDisconnected with its outcome.
        /// </summary>
        protected virtual void PerformConnect()
        {
            CallOnConnected();
        }

        public void Disconnect(string reason)
        {
            OzLogger.Log(LogSource, LogLevel.Info, "Disconnecting" + (string.IsNullOrEmpty(reason) ? "" : ": " + reason));
            PerformDisconnect();
            CallOnDisconnected();
        }

        protected virtual void PerformDisconnect()
        {
        }

        /// <summary>
        /// Sets the state to CONNECTED and raises OnConnected, when it was not connected.
        /// </summary>
        protected void CallOnConnected()
        {
            if (ConnectionState == OzConnectionState.CONNECTED)
                return;
            ConnectionState = OzConnectionState.CONNECTED;
            OzLogger.Log(LogSource, LogLevel.Info, "Connected");
            OnConnected?.Invoke(this, new OzConnEventArgs(ConnectionState));
        }

        /// <summary>
        /// Sets the state to DISCONNECTED and raises OnDisconnected, when it was connected.
        /// </summary>
        protected void CallOnDisconnected()
        {
            var wasConnected = ConnectionState == OzConnectionState.CONNECTED;
            ConnectionState = OzConnectionState.DISCONNECTED;
            if (!wasConnected)
                return;
            OzLogger.Log(LogSource, LogLevel.Info, "Disconnected");
            OnDisconnected?.Invoke(this, new OzConnEventArgs(ConnectionState));
        }

        /// <summary>
        /// Takes a message for the task's recipient. A connection that sends nothing rejects it.
        /// </summary>
        public virtual OzProcResult In(OzMessageDeliveryTask task)
        {
            OzLogger.Log(LogSource, LogLevel.Warning, "This connection does not send messages; message " + task.Message.ID + " rejected");
            return OzProcResult.Rejected;
        }

        /// <summary>
        /// Hands a message that this connection got to the kernel, which logs it and shows it on the
        /// tray icon.
        /// </summary>
        protected void Out_ToEngine(OzMessage message)
        {
            OzLogger.Log(OzLogger.DefaultLogSource, LogLevel.Info,
                "Message from connection " + Name + ": from " + message.FromAddress + " to " + message.ToAddress + ": " + message.Text);
            OzFeatureTrayIcon.ShowMessage(message);
        }
    }
}
