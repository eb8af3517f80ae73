/*
 * Holds the SIP Expires header as a single delta-seconds integer. It renders that value as a
 * header line, copies it and compares it by value. The value is set only in the constructor and is
 * never range-checked, so negative numbers are stored and printed as given.
 */
using System;

namespace Ozeki.VoIP
{
    /// <summary>
    /// "Expires" HCOLON delta-seconds
    /// </summary>
    public sealed class ExpiresHeader : Header, ISIPCloneable<ExpiresHeader>
    {
        /// <summary>
        /// 
        /// </summary>
        public int DeltaSeconds { get; private set; }

        #region Constructor

        /// <summary>
        /// 
        /// </summary>
        /// <param name="ds"></param>
        public ExpiresHeader(int ds)
        {
            DeltaSeconds = ds;
        }

        /// <summary>
        /// 
        /// </summary>
        public override HeaderType HeaderType
        {
            get { return HeaderType.Expires; }
        }

        #endregion

        #region ISIPMessagePart Members

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public override string SIPStringPart()
        {
            // The integer is printed with no padding or unit; for example, DeltaSeconds 3600 gives
            // "Expires: 3600".
            return "Expires: " + DeltaSeconds.ToString();
        }

        /// <summary>
        /// Rekurziv másoló.
        /// </summary>
        /// <returns></returns>
        public ExpiresHeader SIPClone()
        {
            return new ExpiresHeader(DeltaSeconds);
        }

        /// <summary>
        /// Ezt referencia típusként overrideoljuk.
        /// </summary>
        /// <returns></returns>
        public override Header Clone()
        {
            // The untyped Header.Clone forwards to the typed SIPClone, so both return an equal,
            // independent instance.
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
            ExpiresHeader e2 = obj as ExpiresHeader;
            if (e2 == null)
            {
                return false;
            }

            // Two headers are equal exactly when their second counts match.
            if (!DeltaSeconds.Equals(e2.DeltaSeconds))
            {
                return false;
            }

            return true;
        }
    }
}
