/*
 * Identifies a SIP transaction by the top Via's branch and sent-by, the CSeq method and the
 * Call-ID, and is built only through GetTransactionID from a message. Equality and hashing use
 * branch, Call-ID and method. Sent-by is kept for lookups such as CANCEL matching but plays no
 * part in equality.
 */
using Ozeki.Common;

namespace Ozeki.VoIP
{
    public class TransactionID
    {
        public string Branch { get; protected set; }
        public OzTuple<string, int?> SentBy { get; protected set; }
        public MethodType Method { get; protected set; }
        public string CallID { get; protected set; }

        protected TransactionID(string branch, OzTuple<string, int?> sentBy, MethodType method, string callID)
        {
            Branch = branch;
            SentBy = sentBy;
            Method = method;
            CallID = callID;
        }

        /// <summary>
        /// Returns null when the message lacks a Via, Call-ID or CSeq header, so callers must check
        /// for null.
        /// </summary>
        public static TransactionID GetTransactionID(SIPMessage message)
        {
            var via = message.GetFirstVia();
            if(via == null)
            {
                return null;
            }

            var callIDHeader = message.GetHeader(HeaderType.CallID) as CallID;
            if(callIDHeader == null)
            {
                return null;
            }

            var cSeqHeader = message.GetHeader(HeaderType.CSeq) as CSeq;
            if(cSeqHeader == null)
            {
                return null;
            }

            return new TransactionID(via.Branch, via.SentBy, cSeqHeader.Method.Type, callIDHeader.Value);
        }

        public override string ToString()
        {
            // E.g. method Ack with branch "abc" gives "Ack-abc".
            return string.Format("{0}-{1}", Method, Branch);
        }

        public override int GetHashCode()
        {
            // Sums the hashes of exactly the fields that Equals compares, so equal IDs hash alike.
            return Branch.GetHashCode() + CallID.GetHashCode() + Method.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            var id = obj as TransactionID;
            if(id == null)
            {
                return false;
            }

            if (Branch.Equals(id.Branch) && CallID.Equals(id.CallID) && Method.Equals(id.Method))
            {
                return true;
            }

            return false;
        }
    }
}
