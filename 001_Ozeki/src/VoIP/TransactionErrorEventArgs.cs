/*
 * Event data for a transaction failure: the transaction, the kind of error and the message
 * involved, plus a fixed reason text chosen by the kind.
 */
using System;

namespace Ozeki.VoIP
{
    public class TransactionErrorEventArgs : EventArgs
    {
        public AbstractTransaction Transaction { get; private set; }
        public TransactionErrorInfo ErrorType { get; private set; }
        public SIPMessage CurrentSIPMessage { get; private set; }

        public string ReasonPhrase
        {
            get
            {
                if (ErrorType == TransactionErrorInfo.TIMEOUT)
                {
                    return "Request timed out.";
                }

                // Any kind other than TIMEOUT, such as TRANSPORT_ERROR, reads as a lost
                // connection.
                return "Connection lost.";
            }
        }

        public TransactionErrorEventArgs(TransactionErrorInfo errorType, AbstractTransaction transaction, SIPMessage msg)
        {
            ErrorType = errorType;
            Transaction = transaction;
            // With no message given, the transaction's own request is used.
            CurrentSIPMessage = msg ?? transaction.RequestMessage;
        }
    }
}
