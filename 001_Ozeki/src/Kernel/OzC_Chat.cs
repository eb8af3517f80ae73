using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// A connection that chats with the kernel: it makes text messages of what it notices, answers
    /// the commands sent to it ("help" lists them) and has powers such as subscribers.
    /// </summary>
    [DataContract(Namespace = "Ozeki", Name = "OzC_Chat")]
    public class OzC_Chat : OzC
    {
        OzPowerHost _powerHost;

        protected override void CreateDefaultConfig()
        {
            Config = new OzConf_C_Chat();
        }

        public virtual OzConnectionMode ConnectionMode
        {
            get { return OzConnectionMode.Chat; }
        }

        /// <summary>
        /// The powers, made by CreatePowers when first asked for.
        /// </summary>
        public OzPowerHost PowerHost
        {
            get
            {
                if (_powerHost == null)
                {
                    _powerHost = new OzPowerHost();
                    CreatePowers();
                }
                return _powerHost;
            }
        }

        protected virtual void CreatePowers()
        {
        }

        protected void CreatePower(Type powerType)
        {
            _powerHost.Add(Activator.CreateInstance(powerType, this));
        }

        /// <summary>
        /// Called when the user saved new settings.
        /// </summary>
        protected virtual void ConfigUpdated(OzConf_C conf)
        {
        }

        internal void CallConfigUpdated()
        {
            ConfigUpdated(Config);
        }

        [OnDeserialized]
        void onDeserialized(StreamingContext context)
        {
            OnDeserializedByOzF2();
        }

        /// <summary>
        /// Called when the connection was loaded from the saved settings.
        /// </summary>
        public virtual void OnDeserializedByOzF2()
        {
        }

        /// <summary>
        /// Releases what the connection holds.
        /// </summary>
        protected virtual void SafeDispose()
        {
        }

        /// <summary>
        /// The commands the connection answers.
        /// </summary>
        public virtual string GetHelpMsg()
        {
            return "<B>help</B> - list of commands<BR>\r\n";
        }

        /// <summary>
        /// Takes a message; "help" is answered with the list of commands.
        /// </summary>
        public override OzProcResult In(OzMessageDeliveryTask task)
        {
            OzLogger.Log(LogSource, LogLevel.Info, "Message from " + task.Message.FromAddress + ": " + task.Message.Text);
            if (task.Message.Text != null && task.Message.Text.Trim().ToLowerInvariant() == "help")
                Out_ToEngine(task, GetHelpMsg());
            return OzProcResult.Processed;
        }

        /// <summary>
        /// A new message of the connection, to the configured recipient.
        /// </summary>
        protected void Out_ToEngine(string text)
        {
            var config = Config as OzConf_C_Chat;
            Out_ToEngine(new OzMessage { FromAddress = Name, ToAddress = config == null ? "" : config.ToAddressOutgoing ?? "", Text = text });
        }

        /// <summary>
        /// The answer to the sender of the task's message.
        /// </summary>
        protected void Out_ToEngine(OzMessageDeliveryTask task, string text)
        {
            Out_ToEngine(new OzMessage { FromAddress = Name, ToAddress = task.Message.FromAddress, Text = text });
        }

        internal void Out_ToSubscriber(string subscriber, string text)
        {
            Out_ToEngine(new OzMessage { FromAddress = Name, ToAddress = subscriber, Text = text });
        }

        /// <summary>
        /// The tabs the connection adds to its page.
        /// </summary>
        public virtual List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
        {
            return new List<OzProvidedTabPage>();
        }

        /// <summary>
        /// The controls with which the user tries the connection; null when it has none.
        /// </summary>
        public virtual OzGPC GetTestGPC()
        {
            return null;
        }

        public OzGPC GetNameGPC()
        {
            return new OzGPC_Label(Name);
        }
    }
}
