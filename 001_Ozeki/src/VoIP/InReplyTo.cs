/*
 * Represents the SIP In-Reply-To header as a list of call-ID strings. It renders them
 * comma-separated, copies them into a fresh array and compares two headers by structural equality
 * of the lists. The sequence is kept exactly as the constructor received it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki.VoIP
{
    /// <summary>
    /// "In-Reply-To" HCOLON callid *(COMMA callid)
    /// </summary>
    internal sealed class InReplyTo : Header, ISIPCloneable<InReplyTo>
    {
        /// <summary>
        /// 
        /// </summary>
        public IEnumerable<string> CallID { get; private set; }

        #region Constructor

        /// <summary>
        /// 
        /// </summary>
        /// <param name="callid"></param>
        public InReplyTo(IEnumerable<string> callid)
        {
            CallID = callid;
        }

        /// <summary>
        /// 
        /// </summary>
        public override HeaderType HeaderType
        {
            get { return HeaderType.InReplyTo; }
        }

        #endregion

        #region ISIPMessagePart Members

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public override string SIPStringPart()
        {
            // Each call-ID is rendered through object formatting, and Util.InnerSepPrintObjectList
            // joins the results with ", ".
            return "In-Reply-To: " + Util.InnerSepPrintObjectList(CallID.Cast<object>(), ", ");
        }

        /// <summary>
        /// Rekurziv másoló.
        /// </summary>
        /// <returns></returns>
        public InReplyTo SIPClone()
        {
            // Count() enumerates the sequence once to size the array and the loop enumerates it
            // again. Strings are immutable, so copying the references is enough to detach the
            // clone from the caller's collection.
            var cids = new string[CallID.Count()];
            var i = 0;
            foreach (string cid in CallID)
            {
                cids[i++] = cid;
            }

            return new InReplyTo(cids);
        }

        /// <summary>
        /// Ezt referencia típusként overrideoljuk.
        /// </summary>
        /// <returns></returns>
        public override Header Clone()
        {
            return SIPClone();
        }

        #endregion

        /// <summary>
        /// 
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            InReplyTo i2 = obj as InReplyTo;
            if (i2 == null)
            {
                return false;
            }

            // The call-ID lists must match under EnumUtils.StructuralEquality.
            if (!EnumUtils.StructuralEquality(CallID, i2.CallID))
            {
                return false;
            }

            return true;
        }
    }
}
