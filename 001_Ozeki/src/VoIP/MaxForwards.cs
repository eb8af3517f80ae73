/*
 * Holds the SIP Max-Forwards header as one integer hop count. It renders the count as a header
 * line, copies it and compares it by value. The constructor stores the value unchecked, so zero or
 * negative counts are kept as given.
 */
using System;

namespace Ozeki.VoIP
{
    /// <summary>
    /// "Max-Forwards" HCOLON 1*DIGIT
    /// </summary>
    internal sealed class MaxForwards : Header, ISIPCloneable<MaxForwards>
    {
        /// <summary>
        /// 
        /// </summary>
        public int Value { get; private set; }

        #region Constructor

        /// <summary>
        /// 
        /// </summary>
        /// <param name="value"></param>
        public MaxForwards(int value)
        {
            Value = value;
        }

        /// <summary>
        /// 
        /// </summary>
        public override HeaderType HeaderType
        {
            get { return HeaderType.MaxForwards; }
        }

        #endregion

        #region ISIPMessagePart Members

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public override string SIPStringPart()
        {
            // The integer is printed without formatting; for example, Value 70 renders as
            // "Max-Forwards: 70".
            return "Max-Forwards: " + Value.ToString();
        }

        /// <summary>
        /// Rekurziv másoló.
        /// </summary>
        /// <returns></returns>
        public MaxForwards SIPClone()
        {
            // The clone carries the same count but is a separate instance, so later changes to one
            // do not affect the other.
            return new MaxForwards(Value);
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
            MaxForwards m2 = obj as MaxForwards;
            if (m2 == null)
            {
                return false;
            }

            // Two headers are equal exactly when their counts match.
            if (!Value.Equals(m2.Value))
            {
                return false;
            }

            return true;
        }
    }
}
