using System;
using System.Collections.Generic;
using Ozeki.Network;
using Ozeki.Common;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Tells a transaction timeout apart from a transport failure.
    /// </summary>
    public enum TransactionErrorType
    {
        TransactionTimeReached,
        TransportLayerError
    }
    /// <summary>
    /// Final outcome reported when a transaction is terminated.
    /// </summary>
    public enum TransactionTermination
    {
        Finished,
        ErrorOccured
    }

    /// <summary>
    /// Names of transaction timers; retransmit timers are kept separate for INVITE, server and
    /// client transactions.
    /// </summary>
    internal enum TimerMTypeName
    {
        INVITE_RETRANSMIT,
        M,
        SERVER_RETRANSMIT,
        WAIT_ACK,
        CLIENT_RETRANSMIT,
        GIVE_RESPONSE,
        WAIT_RESPONSE,
    }

    /// <summary>
    /// Raised with the transaction whose timer ran out.
    /// </summary>
    internal delegate void NewTransactionTimedOutEvent(AbstractTransaction trans);

    /// <summary>Provides methods to manage transactions.</summary>
    public interface ITransactionContainer
    {
        #region Properties
        /// <summary>
        /// Raised after a transaction is stored in the container.
        /// </summary>
        event EventHandler<GenericEventArgs<AbstractTransaction>> TransactionAdded;
        /// <summary>
        /// Reports the terminated transaction together with whether it finished or ended on error.
        /// </summary>
        event EventHandler<GenericEventArgs<OzTuple<AbstractTransaction, TransactionTermination>>> TransactionTerminated;
        event EventHandler<TransactionErrorEventArgs> TransactionError;
        #endregion

        #region Public methods
        ///<summary>Determines whether the specified transaction id is stored in the container.</summary>
        ///<param name="id">Transaction ID which is to be determined.</param>
        ///<returns>True if the specified transaction id is in the container, otherwise returns false.</returns>
        bool Contains(TransactionID id);

        ///<summary>Returns the stored transaction specified by its id.</summary>
        ///<param name="id">Transaction ID which is to be retrieved.</param>
        ///<returns>The transaction specified by the transaction ID.</returns>
        AbstractTransaction GetTransaction(TransactionID id);

        ///<summary>Adds a server transaction to the container. </summary>
        ///<param name="transactionId">Transaction ID of the added transaction.</param>
        ///<param name="transaction">The server transaction which is to be added.</param>
        ///<returns>Returns whether the transaction was added.</returns>
        bool AddTransaction(TransactionID transactionId, ServerTransaction transaction);

        ///<summary>Adds a client transaction to the container.</summary>
        ///<param name="transactionId">Transaction ID of the added transaction.</param>
        ///<param name="transaction">The client transaction which is to be added.</param>
        ///<returns>Returns whether the transaction was added.</returns>
        bool AddTransaction(TransactionID transactionId, ClientTransaction transaction);

        ///<summary>Removes a stored transaction specified by its id. </summary>
        ///<param name="id">The transaction ID of the transaction which is to be removed.</param>
        ///<returns>The removed transaction.</returns>
        AbstractTransaction RemoveTransaction(TransactionID id);
        #endregion
        
        #region Internal methods
        /// <summary>
        /// Finds the transaction that a CANCEL request refers to.
        /// </summary>
        AbstractTransaction FindCancelTransaction(Request req);

        /// <summary>
        /// Typed lookup; the id has to belong to a client transaction.
        /// </summary>
        ClientTransaction GetClientTransaction(TransactionID transactionId);

        /// <summary>
        /// Typed lookup; the id has to belong to a server transaction.
        /// </summary>
        ServerTransaction GetServerTransaction(TransactionID transactionId);

        /// <summary>
        /// Returns every transaction bound to one transport, for example so they can be cleaned up
        /// when that transport closes.
        /// </summary>
        List<AbstractTransaction> GetTransactions(TransportInfo transportInfo);

        #endregion
    }
}
