/*
 * Holds the live SIP transactions in two concurrent maps, one for server and one for client
 * transactions, keyed by transaction ID. Adding a transaction subscribes to its termination and
 * error events and raises TransactionAdded, and removing it unsubscribes. A transaction's
 * termination only raises TransactionTerminated and leaves it in its map, so the owner must call
 * RemoveTransaction. Lookups try client transactions before server ones, and CANCEL matching scans
 * the server map by branch and sent-by.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Ozeki.Common;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    public class TransactionContainer : ITransactionContainer, IContainerChecker
    {
        private ConcurrentDictionary<TransactionID, ServerTransaction> _serverTransactions;
        private ConcurrentDictionary<TransactionID, ClientTransaction> _clientTransactions;

        public TransactionContainer()
        {
            // Server IDs are compared by ServerTransactionIDComparer; client IDs use
            // TransactionID's own Equals and GetHashCode.
            _serverTransactions = new ConcurrentDictionary<TransactionID, ServerTransaction>(new ServerTransactionIDComparer());
            _clientTransactions = new ConcurrentDictionary<TransactionID, ClientTransaction>();
        }

        public event EventHandler<GenericEventArgs<AbstractTransaction>> TransactionAdded;
        /// <summary>
        /// Raised with the terminated transaction as sender, not the container; the tuple carries
        /// the transaction and how it ended.
        /// </summary>
        public event EventHandler<GenericEventArgs<OzTuple<AbstractTransaction, TransactionTermination>>> TransactionTerminated;
        public event EventHandler<TransactionErrorEventArgs> TransactionError;

        #region Interface Methods

        public bool AddTransaction(TransactionID transactionId, ServerTransaction transaction)
        {
            // A duplicate ID returns false without subscribing or raising an event, and the
            // existing transaction stays.
            var result = _serverTransactions.TryAdd(transactionId, transaction);
            
            if(result)
            {
                SubscribeTransactionEvents(transaction);
                OnTransactionAdded(transaction);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same rules as the server overload, applied to the client map.
        /// </summary>
        public bool AddTransaction(TransactionID transactionId, ClientTransaction transaction)
        {
            var result = _clientTransactions.TryAdd(transactionId, transaction);
            
            if(result)
            {
                SubscribeTransactionEvents(transaction);
                OnTransactionAdded(transaction);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Client map first: if both maps held the ID, only the client transaction is removed and
        /// returned, and a second call removes the server one. Returns null when neither map has
        /// it.
        /// </summary>
        public AbstractTransaction RemoveTransaction(TransactionID id)
        {
            AbstractTransaction removed = RemoveClientTransaction(id);
            if (removed != null)
            {
                UnsubscribeTransactionEvents(removed);
                return removed;
            }

            removed = RemoveServerTransaction(id);
            if (removed != null)
            {
                UnsubscribeTransactionEvents(removed);
                return removed;
            }
            
            return null;
        }

        /// <summary>
        /// Same client-first order as RemoveTransaction.
        /// </summary>
        public AbstractTransaction GetTransaction(TransactionID id)
        {
            var client = GetClientTransaction(id);
            if(client != null)
            {
                return client;
            }

            var server = GetServerTransaction(id);
            if (server != null)
            {
                return server;
            }

            return null;
        }

        public ClientTransaction GetClientTransaction(TransactionID transactionId)
        {
            ClientTransaction transaction = null;

            // A null ID gives null instead of reaching the dictionary, which throws on a null key.
            if(transactionId != null)
            {
                _clientTransactions.TryGetValue(transactionId, out transaction);   
            }

            return transaction;
        }

        public ServerTransaction GetServerTransaction(TransactionID transactionId)
        {
            ServerTransaction transaction = null;

            if(transactionId != null)
            {
                _serverTransactions.TryGetValue(transactionId, out transaction);
            }

            return transaction;
        }

        public bool Contains(TransactionID id)
        {
            if (_clientTransactions.ContainsKey(id))
            {
                return true;
            }

            if (_serverTransactions.ContainsKey(id))
            {
                return true;
            }

            return false;
        }

        public AbstractTransaction FindCancelTransaction(Request req)
        {
            // Built from the CANCEL's top Via, Call-ID and CSeq; null when any of them is missing.
            var cancelTransactionID = TransactionID.GetTransactionID(req);
            if(cancelTransactionID == null)
            {
                return null;
            }

            return FindCancelTransaction(cancelTransactionID);
        }

        #endregion

        #region Event Handlers

        void transaction_TransactionTerminated(object sender, EventArgs e)
        {
            var transaction = (AbstractTransaction)sender;
            // Every termination is reported as Finished; the transaction stays stored until
            // RemoveTransaction.
            OnTransactionTerminated(transaction, TransactionTermination.Finished);
        }

        private void SubscribeTransactionEvents(AbstractTransaction transaction)
        {
            transaction.TransactionTerminated += transaction_TransactionTerminated;
            transaction.TransactionErrorOccurred += transaction_TransactionError;
        }

        /// <summary>
        /// Must mirror SubscribeTransactionEvents so a removed transaction no longer reaches the
        /// container's events.
        /// </summary>
        private void UnsubscribeTransactionEvents(AbstractTransaction transaction)
        {
            transaction.TransactionTerminated -= transaction_TransactionTerminated;
            transaction.TransactionErrorOccurred -= transaction_TransactionError;
        }

        /// <summary>
        /// Passes the transaction's own event args on unchanged, with the container as sender.
        /// </summary>
        void transaction_TransactionError(object sender, TransactionErrorEventArgs e)
        {
            OnTransactionError(e);
        }

        #endregion

        #region Event Handling Function

        private void OnTransactionAdded(AbstractTransaction transaction)
        {
            // The handler list is copied before the null check, so an unsubscribe in between
            // cannot lead to a call on null.
            var ev = TransactionAdded;
            if(ev != null)
            {
                ev(this, new GenericEventArgs<AbstractTransaction>(transaction));
            }
        }

        private void OnTransactionError(TransactionErrorEventArgs e)
        {
            var ev = TransactionError;
            if(ev != null)
            {
                ev(this, e);
            }
        }

        private void OnTransactionTerminated(AbstractTransaction transaction, TransactionTermination termination)
        {
            if (TransactionTerminated != null)
            {
                var arg = new OzTuple<AbstractTransaction, TransactionTermination>(transaction, termination);
                TransactionTerminated(transaction, new GenericEventArgs<OzTuple<AbstractTransaction, TransactionTermination>>(arg));
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// TryRemove leaves the out value null when the ID is absent, and callers use that as the
        /// not-found signal.
        /// </summary>
        private ClientTransaction RemoveClientTransaction(TransactionID transactionId)
        {
            ClientTransaction removed;
            _clientTransactions.TryRemove(transactionId, out removed);
            return removed;
        }

        private ServerTransaction RemoveServerTransaction(TransactionID transactionId)
        {
            ServerTransaction removed;
            _serverTransactions.TryRemove(transactionId, out removed);
            return removed;
        }

        /// <summary>
        /// Search for a server transaction that needs to be cancelled. The cancelTransactionID is taken from the CANCEL message
        /// The search is done based on the branch number, the sender's ip address and port, and the request method.
        /// </summary>
        /// <param name="cancelTransactionID">The identifier of the cancel transaction.</param>
        /// <returns>ServerTransaction or null</returns>
        private AbstractTransaction FindCancelTransaction(TransactionID cancelTransactionID)
        {
            var branch = cancelTransactionID.Branch;
            var sentBy = cancelTransactionID.SentBy;

            // Linear scan of all server transactions that ignores Call-ID and method. The first
            // non-CANCEL transaction with the same branch and sent-by is returned, e.g. the INVITE
            // that the CANCEL targets.
            foreach (var transaction in _serverTransactions)
            {
                if (transaction.Value.TransactionID.Branch.Equals(branch) && transaction.Value.TransactionID.SentBy.Equals(sentBy))
                {
                    if (transaction.Value.RequestMessage.CSeq.Method.Type != MethodType.Cancel)
                    {
                        return transaction.Value;
                    }
                    // CANCELs cannot be cancelled.
                }
            }

            return null;
        }

        /// <summary>
        /// Linear scan of both maps, client transactions first, matching each request's
        /// TransportInfo by equality; returns an empty list when none match.
        /// </summary>
        public List<AbstractTransaction> GetTransactions(TransportInfo transportInfo)
        {
            var transactions = new List<AbstractTransaction>();

            foreach (var keyValuePair in _clientTransactions)
            {
                var clientTransaction = keyValuePair.Value;
                if(clientTransaction.RequestMessage.TransportInfo.Equals(transportInfo)){
                    transactions.Add(clientTransaction);
                }
            }

            foreach (var keyValuePair in _serverTransactions)
            {
                var serverTransaction = keyValuePair.Value;
                if(serverTransaction.RequestMessage.TransportInfo.Equals(transportInfo)){
                    transactions.Add(serverTransaction);
                }
            }

            return transactions;
        }

        /// <summary>
        /// True only when both maps are empty.
        /// </summary>
        public bool IsCleared()
        {
            if(_serverTransactions.Count > 0)
            {
                return false;
            }

            if(_clientTransactions.Count > 0)
            {
                return false;
            }

            return true;
        }

        #endregion
    }
}
