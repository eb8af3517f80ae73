using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// The protocol levels of a connection. Data to send goes to the top level; what a level
    /// receives, and the outcome of its submits, go up to the owner through the events.
    /// </summary>
    public class OzProtocolStack : IDisposable
    {
        readonly List<OzP> _levels = new List<OzP>();

        public OzC Owner { get; set; }
        public string ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public OzLogSource LogSource { get; set; }
        public bool UseThread { get; set; }

        /// <summary>
        /// An OzConnection.State value.
        /// </summary>
        public byte ConnectionState { get; private set; } = (byte)OzConnection.State.Disconnected;

        public event EventHandler<OzEventArgs<object>> DataReceived;
        public event EventHandler<OzEventArgs<OzSubmitReport>> SubmitResult;

        /// <summary>
        /// Makes a level of the given type with the given settings and puts it on top.
        /// </summary>
        public void Push(Type protocolType, OzConf_P config)
        {
            var level = (OzP)Activator.CreateInstance(protocolType, config);
            level.Stack = this;
            _levels.Add(level);
        }

        /// <summary>
        /// Connects the levels from the bottom up on the caller's thread; the stack is connected
        /// when every level is.
        /// </summary>
        public void ConnectAndWait()
        {
            var connected = true;
            foreach (var level in _levels)
            {
                if (level.Connect() != OzConnectionState.CONNECTED)
                {
                    connected = false;
                    break;
                }
            }
            ConnectionState = (byte)(connected ? OzConnection.State.Connected : OzConnection.State.Disconnected);
        }

        public void Disconnect()
        {
            foreach (var level in Enumerable.Reverse(_levels))
                level.Disconnect();
            ConnectionState = (byte)OzConnection.State.Disconnected;
        }

        public OzProcResult SendData(object data, out string transferReferenceIDorErrorMessage)
        {
            var top = _levels.LastOrDefault();
            if (top == null || ConnectionState != (byte)OzConnection.State.Connected)
            {
                transferReferenceIDorErrorMessage = "Not connected";
                return OzProcResult.Rejected;
            }
            if (!top.IsSupportedDataTypeFromAbove(data))
            {
                transferReferenceIDorErrorMessage = "Unsupported data";
                return OzProcResult.Rejected;
            }
            return top.SendData(data, out transferReferenceIDorErrorMessage);
        }

        internal void CallOnDataReceived(object data)
        {
            DataReceived?.Invoke(this, new OzEventArgs<object>(data));
        }

        internal void CallOnSubmitResult(OzSubmitReport report)
        {
            SubmitResult?.Invoke(this, new OzEventArgs<OzSubmitReport>(report));
        }

        public void Dispose()
        {
            foreach (var level in _levels)
                level.Dispose();
            _levels.Clear();
        }
    }
}
