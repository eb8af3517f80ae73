/*
 * Stores instant messages in a concurrent dictionary, keyed by the transaction ID computed from a
 * SIP message. Replace moves an entry from one request's transaction to another's. Remove takes an
 * entry out using the ID of any message, and IsCleared reports whether no entries remain.
 */
namespace Ozeki.VoIP {

    using System.Collections.Concurrent;
    using Ozeki.Common;

    internal class SentMessageContainer : IContainerChecker {
         private readonly ConcurrentDictionary<TransactionID, InstantMessage> _instantMessages;

        public SentMessageContainer() {
            _instantMessages = new ConcurrentDictionary<TransactionID, InstantMessage>();       
        }        

        public bool Add(Request request, InstantMessage message) {
            var transId = TransactionID.GetTransactionID(request);
            return Add(transId, message);
        }

        public bool Add(TransactionID transId, InstantMessage message) {
            // TryAdd returns false and keeps the existing entry when the ID is already present.
            return _instantMessages.TryAdd(transId,message);
        }

        public bool Replace(Request originalRequest, Request newRequest) {            
            var originalTransId = TransactionID.GetTransactionID(originalRequest);
            InstantMessage inst;
            // When the original ID has no entry, nothing is added and the result is false.
            _instantMessages.TryRemove(originalTransId, out inst);
            if (inst != null) {
                var newTransId = TransactionID.GetTransactionID(newRequest);
                return _instantMessages.TryAdd(newTransId, inst);
            }
            return false;
        }

        internal InstantMessage Remove(SIPMessage msg) {
            var transId = TransactionID.GetTransactionID(msg);
            InstantMessage result;
            _instantMessages.TryRemove(transId, out result);
            return result;
        }

        public bool IsCleared() {
            return _instantMessages.Count == 0;
        }     
    }
}
