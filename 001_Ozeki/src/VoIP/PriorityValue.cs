/*
 * Represents a message priority either as a known PriorityEnum value with a fixed token or as a
 * free-form token. The enum constructor maps known values to their tokens and refuses
 * OtherPriority. The string constructor always records OtherPriority with the given token.
 * SIPStringPart writes only the token.
 */
using System;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Üzenet prioritását jelző jelzés.
    /// </summary>
    internal class PriorityValue : ISIPMessagePart
    {
        /// <summary>
        /// Ismert PriorityValue.
        /// </summary>
        public PriorityEnum Priority { get; private set; }

        /// <summary>
        /// 
        /// </summary>
        public string PriorityToken { get; private set; }

        #region Constructor

        /// <summary>
        /// 
        /// </summary>
        /// <param name="p"></param>
        public PriorityValue(PriorityEnum p)
        {
            // OtherPriority is reserved for the string constructor, because the enum alone cannot
            // supply the token text.
            if (p == PriorityEnum.OtherPriority)
            {
                throw new ArgumentException("Priority value can't be other priority!");
            }
            Priority = p;
            // Each known priority maps to its lowercase wire token; for example,
            // PriorityEnum.NonUrgent gives "non-urgent".
            switch (p)
            {
                case PriorityEnum.Emergency:
                    PriorityToken = "emergency";
                    break;
                case PriorityEnum.NonUrgent:
                    PriorityToken = "non-urgent";
                    break;
                case PriorityEnum.Normal:
                    PriorityToken = "normal";
                    break;
                case PriorityEnum.Urgent:
                    PriorityToken = "urgent";
                    break;
                // Any enum value not listed above leaves PriorityToken null.
                default:
                    // nem létezik másik eset.
                    break;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="pt"></param>
        public PriorityValue(string pt)
        {
            // Any string is accepted, including one that equals a known token such as "urgent",
            // and it is still tagged as OtherPriority.
            Priority = PriorityEnum.OtherPriority;
            PriorityToken = pt;
        }

        #endregion

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public string SIPStringPart()
        {
            return PriorityToken;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            PriorityValue pv = obj as PriorityValue;
            if (pv == null)
            {
                return false;
            }

            // Both the enum and the token must match. new PriorityValue("urgent") and new
            // PriorityValue(PriorityEnum.Urgent) share the token "urgent" but differ here, so they
            // are unequal.
            if (!Priority.Equals(pv.Priority))
            {
                return false;
            }

            if (!PriorityToken.Equals(pv.PriorityToken))
            {
                return false;
            }

            return true;
        }
    }
}
