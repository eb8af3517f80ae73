using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// One level of a protocol stack. It sends the data handed down to it (PerformSendData) and
    /// passes what it receives, and the outcome of its submits, up to the stack.
    /// </summary>
    [DataContract(Namespace = "Ozeki", Name = "OzP")]
    public abstract class OzP : IDisposable
    {
        readonly object _sync = new object();
        bool _connected;
        OzLogSource _logSource;

        public OzConf_P Config { get; }
        public string Name { get; set; }
        public bool UseThread { get; set; }

        /// <summary>
        /// The stack the level was pushed onto.
        /// </summary>
        public OzProtocolStack Stack { get; internal set; }

        /// <summary>
        /// The ID of the stack, which is that of its connection.
        /// </summary>
        public string ID
        {
            get { return Stack?.ID; }
        }

        public OzLogSource LogSource
        {
            get { return Stack?.LogSource ?? _logSource; }
        }

        protected OzP(string name)
        {
            Name = name;
            _logSource = OzLogSource.Create(name);
        }

        protected OzP(OzConf_P config, string name) : this(name)
        {
            Config = config;
        }

        public abstract bool IsSupportedDataTypeFromAbove(object data);
        public abstract bool IsSupportedDataTypeFromBelow(object data);

        protected abstract OzConnectionState PerformConnect();
        protected abstract void PerformDisconnect();
        protected abstract OzProcResult PerformSendData(object data, out string transferReferenceIDorErrorMessage);

        internal OzConnectionState Connect()
        {
            _connected = true;
            return PerformConnect();
        }

        /// <summary>
        /// Undoes a connect, whatever its outcome was; further calls do nothing.
        /// </summary>
        public void Disconnect()
        {
            if (!_connected)
                return;
            _connected = false;
            PerformDisconnect();
        }

        internal OzProcResult SendData(object data, out string transferReferenceIDorErrorMessage)
        {
            return PerformSendData(data, out transferReferenceIDorErrorMessage);
        }

        protected void CallOnDataReceived(object data)
        {
            Stack?.CallOnDataReceived(data);
        }

        protected void CallOnSubmitSuccessful(OzMessageDeliveryTask task, string transferReference)
        {
            Stack?.CallOnSubmitResult(new OzSubmitReport(task.Message.ID, OzSubmitReport.SubmitStatusType.Confirmed, transferReference, ""));
        }

        protected void CallOnSubmitFailed(OzMessageDeliveryTask task, string errorMessage)
        {
            Stack?.CallOnSubmitResult(new OzSubmitReport(task.Message.ID, OzSubmitReport.SubmitStatusType.Rejected, "", errorMessage));
        }

        protected virtual void DisposeWithoutLock()
        {
        }

        public void Dispose()
        {
            lock (_sync)
                DisposeWithoutLock();
        }
    }
}
