/*
 * Decides whether a SIP message carries what a transaction needs: IsValid runs the minimal header
 * check, then the transaction ID check, then the first Via branch check, and stops at the first
 * one that fails.
 */
namespace Ozeki.VoIP
{
    public class SIPMessageValidator : ISIPMessageValidator
    {
 
  
        /// <summary>
        /// Returns true only when all three checks pass; for example a message with no Call-ID
        /// fails the header check, so the later checks never run on it.
        /// </summary>
        public bool IsValid(SIPMessage msg)
        {
            if (!HasAllMinimalHeaders(msg))
            {
                return false;
            }
            if (!HasTransactionId(msg))
            {
                return false;
            }

            if (!HasBranch(msg))
            {
                return false;
            }
            return true;

        }

        private bool HasBranch(SIPMessage msg)
        {
            Via v = msg.GetFirstVia();
            if (v == null)
            {
                return false;
            }
            if(v.Branch == null)
            {
                return false;
            }
            return true;
        }

        private bool HasTransactionId(SIPMessage msg)
        {
            return (TransactionID.GetTransactionID(msg) != null);
        }

        private bool HasAllMinimalHeaders(SIPMessage msg)
        {
            return ((msg.GetFirstVia() != null) &&
                    (msg.CallID != null) &&
                    (msg.CSeq != null) &&
                    (msg.From != null) &&
                    (msg.To != null));
        }

        
    }
}
