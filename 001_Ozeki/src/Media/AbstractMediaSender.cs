using System;
using System.Collections.Generic;
using Ozeki.Common;

namespace Ozeki.Media
{
    /// <summary>
    /// Base of the media senders: keeps the connected receivers and hands every piece of data
    /// sent to each of them, in the order they were connected. TFormat is the format type of
    /// the data.
    /// </summary>
    public abstract class AbstractMediaSender<TData, TFormat> : IDisposable where TData : MediaData
    {
        private readonly object _receiversSync = new object();
        // Replaced, never changed, so sending can go over it without a lock.
        private List<object> _receivers = new List<object>();

        /// <summary>
        /// Identifies the sender in logs.
        /// </summary>
        public string ID { get; private set; }

        protected AbstractMediaSender()
        {
            ID = UniqueIdGenerator.GenerateId();
        }

        protected bool AddReceiver(object receiver)
        {
            lock (_receiversSync)
            {
                if (receiver == null || _receivers.Contains(receiver))
                    return false;
                _receivers = new List<object>(_receivers) { receiver };
                return true;
            }
        }

        protected bool RemoveReceiver(object receiver)
        {
            lock (_receiversSync)
            {
                if (!_receivers.Contains(receiver))
                    return false;
                var receivers = new List<object>(_receivers);
                receivers.Remove(receiver);
                _receivers = receivers;
                return true;
            }
        }

        protected bool HasReceiver(object receiver)
        {
            return _receivers.Contains(receiver);
        }

        /// <summary>
        /// Hands the data to every connected receiver. Null data is not sent.
        /// </summary>
        protected internal void SendMediaData(TData data)
        {
            if (data == null)
                return;
            foreach (var receiver in _receivers)
                Deliver(receiver, data);
        }

        /// <summary>
        /// Gives the data to one receiver.
        /// </summary>
        protected abstract void Deliver(object receiver, TData data);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Forgets the receivers; derived classes free their own resources and call this.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            lock (_receiversSync)
            {
                _receivers = new List<object>();
            }
        }
    }
}
