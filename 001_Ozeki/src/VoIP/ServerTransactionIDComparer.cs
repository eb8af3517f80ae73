/*
 * Compares server transaction IDs for hashed lookup, treating an ACK as matching the INVITE it
 * belongs to.
 */
using System.Collections.Generic;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Class used to compare server transaction IDs.
    /// </summary>
    public class ServerTransactionIDComparer : IEqualityComparer<TransactionID>
    {
        public bool Equals(TransactionID x, TransactionID y)
        {
            // Branch, sent-by and Call-ID must all match before the methods are looked at.
            if(!x.Branch.Equals(y.Branch))
            {
                return false;
            }

            if (!x.SentBy.Equals(y.SentBy))
            {
                return false;
            }

            if (!x.CallID.Equals(y.CallID))
            {
                return false;
            }

            // If either side is ACK, the other must be INVITE or ACK: ACK against INVITE is equal,
            // ACK against BYE is not. When neither side is ACK, the methods are not compared.
            if (x.Method == MethodType.Ack)
            {
                if (!(y.Method.Equals(MethodType.Invite)))
                {
                    if (!(y.Method.Equals(MethodType.Ack)))
                    {
                        return false;
                    }
                }
            }

            if (y.Method == MethodType.Ack)
            {
                if (!(x.Method.Equals(MethodType.Invite)))
                {
                    if(!(x.Method.Equals(MethodType.Ack)))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Override for GetHashCode
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int GetHashCode(TransactionID obj)
        {
            MethodType methodType = obj.Method;
            // ACK hashes as INVITE, so an ACK and its INVITE, which Equals treats as equal, land
            // in the same bucket.
            if (methodType == MethodType.Ack)
            {
                methodType = MethodType.Invite;
            }
            return (obj.Branch.GetHashCode() + obj.SentBy.GetHashCode() + obj.CallID.GetHashCode()
                + methodType.GetHashCode());
        }
    }
}
