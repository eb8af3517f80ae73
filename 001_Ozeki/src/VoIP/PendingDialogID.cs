namespace Ozeki.VoIP
{
    /// <summary>
    /// Pending id of the dialog
    /// </summary>
    public class PendingDialogID
    {
        private TransactionID _transactionID;
        /// <summary>
        /// Call Id of the message.
        /// </summary>
        public string CallID { get; private set; }
        /// <summary>
        /// Tag parameter of the message.
        /// </summary>
        public string Tag { get; private set; }
        /// <summary>
        /// PendingDialogID constructor
        /// </summary>
        /// <param name="callID"></param>
        /// <param name="tag"></param>
        /// <param name="transactionID"></param>
        public PendingDialogID(string callID, string tag, TransactionID transactionID = null)
        {
            CallID = callID;
            Tag = tag;
            _transactionID = transactionID;
        }
        /// <summary>
        /// Creates a PendingDialogID from SIPMessage
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static PendingDialogID CalculateFromSIPMessage(SIPMessage msg)
        {
            // The transaction ID is taken before the null checks. Any missing Call-ID, From or
            // From tag gives null.
            var transId = TransactionID.GetTransactionID(msg);
            if (msg.CallID == null) return null;
            if (msg.From == null) return null;
            if (msg.From.TagParam == null) return null;
            return new PendingDialogID(msg.CallID.Value, msg.From.TagParam.Value, transId);
        }
        /// <summary>
        /// Checks if the PendingDialogIDs are the same.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            var other = obj as PendingDialogID;
            if (other == null) return false;
            // Only the Call-ID and tag are compared. The transaction ID is left out, so IDs from
            // different transactions of the same setup are equal.
            if (!CallID.Equals(other.CallID)) return false;
            if (!Tag.Equals(other.Tag)) return false;
            return true;
        }
        /// <summary>
        /// Returns the TransactionID of the PendingDialogID if defined. If not returns null.
        /// </summary>
        /// <returns></returns>
        public TransactionID GetTransactionID()
        {
            return _transactionID;
        }
        /// <summary>
        /// Sets the TransactionID of the PendingDialogID if it was not defined before.
        /// </summary>
        /// <param name="transactionID"></param>
        public void SetTransactionID(TransactionID transactionID)
        {
            // The first transaction ID set is kept, and later calls do nothing.
            if (_transactionID != null) return;
            _transactionID = transactionID;
        }

        /// <summary>
        /// Returns the HashCode of the PendingDialogID object. Needed when used in a Dictionary.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // This throws if the Call-ID or tag is null, so such IDs cannot be used as dictionary
            // keys.
            return CallID.GetHashCode() + Tag.GetHashCode();
        }
        /// <summary>
        /// Returns a string contains the CallID and Tag.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return string.Format("{0}-{1}", CallID, Tag);
        }
    }
}
