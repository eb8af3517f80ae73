using System;

namespace Ozeki.VoIP
{
    /// <summary>
    /// "Date" HCOLON SIP-date
    /// </summary>
    internal sealed class Date : Header, ISIPCloneable<Date>
    {
        /// <summary>
        /// Üzenet elküldésének/generálásának időpontja
        /// </summary>
        public DateTime Value { get; private set; }

        #region Constructor

        /// <summary>
        /// 
        /// </summary>
        /// <param name="value"></param>
        public Date(DateTime value)
        {
            Value = value;
        }

        /// <summary>
        /// 
        /// </summary>
        public override HeaderType HeaderType
        {
            get { return HeaderType.Date; }
        }

        #endregion

        #region ISIPMessagePart Members

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public override string SIPStringPart()
        {
            // The "r" format prints an RFC 1123 style date such as "Sun, 06 Nov 1994 08:49:37 GMT"
            // without converting the value, so it should already be in UTC.
            return "Date: " + Value.ToString("r");
        }

        /// <summary>
        /// Rekurziv másoló.
        /// </summary>
        /// <returns></returns>
        public Date SIPClone()
        {
            // DateTime is a value type, so the clone copies it.
            return new Date(Value);
        }

        /// <summary>
        /// Ezt referencia típusként overrideoljuk.
        /// </summary>
        /// <returns></returns>
        public override Header Clone()
        {
            // Lets code holding a Header get a typed copy through the base method.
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
            Date d2 = obj as Date;
            if (d2 == null)
            {
                return false;
            }

            // DateTime equality compares ticks only and ignores Kind, so local and UTC values with
            // the same clock reading are equal.
            if (!Value.Equals(d2.Value))
            {
                return false;
            }

            return true;
        }
    }
}
