/*
 * Keeps each outgoing request under its transaction ID so that responses and transaction failures
 * can be traced back to what was sent. UserAgentLayer adds every transmitted request and removes
 * it when the transaction terminates, and RegisterUAC also removes it on transaction errors. The
 * backing ConcurrentDictionary lets these calls come from different threads. Both removal methods
 * raise RequestRemoved with the key and the request. IsCleared reports whether nothing is stored.
 */
using System;
using System.Collections.Concurrent;
using Ozeki.Common;

namespace Ozeki.VoIP
{
    public sealed class RequestContentBuffer : IContainerChecker
    {
        public RequestContentBuffer()
        {
            _requests = new ConcurrentDictionary<TransactionID, Request>();
        }

        public bool AddRequest(Request req)
        {
            TransactionID transactionID = TransactionID.GetTransactionID(req);
            if (transactionID.Method == MethodType.Ack)
            {
                return true; // ACK is not expected as response
            }

            // A second request with the same transaction ID is refused and the first one is kept.
            // UserAgentLayer.TransmitMessage ignores this false result.
            if (_requests.TryAdd(transactionID, req))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// When the ID is absent, this returns null and raises no event.
        /// </summary>
        public Request GetAndRemoveRequest(TransactionID id)
        {
            Request req;
            if (_requests.TryRemove(id, out req))
            {
                DoRequestRemovedEvent(id, req);
            }

            return req;
        }

        public Request GetRequest(TransactionID id)
        {
            Request req;
            _requests.TryGetValue(id, out req);
            return req;
        }

        public bool RemoveRequest(TransactionID key)
        {
            Request req;
            var keyValue = _requests.TryRemove(key, out req);
            if (!keyValue)
            {
                return false;
            }

            DoRequestRemovedEvent(key, req);
            return true;
        }

        public bool Contains(TransactionID key)
        {
            return _requests.ContainsKey(key);
        }

        public event EventHandler<GenericEventArgs<OzTuple<TransactionID, Request>>> RequestRemoved;

        /// <summary>
        /// The event fires after the entry is gone, on the thread that removed it, so handlers
        /// cannot read the request back through GetRequest and must use the event arguments.
        /// </summary>
        void DoRequestRemovedEvent(TransactionID key, Request request)
        {
            var handler = RequestRemoved;
            var args = new OzTuple<TransactionID, Request>(key, request);
            if (handler != null)
            {
                handler(this, new GenericEventArgs<OzTuple<TransactionID, Request>>(args));
            }
        }

        public bool IsCleared()
        {
            return _requests.Count == 0;
        }
        readonly ConcurrentDictionary<TransactionID, Request> _requests;
    }
}
