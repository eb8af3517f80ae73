/*
 * Stores a numeric code, a CauseCodes value and a text, which can only be set by the constructor,
 * and defines equality and hashing over all three.
 */
using System;

namespace Ozeki.VoIP
{
    public class Q850Info : IEquatable<Q850Info>
    {
        public CauseCodes CauseCode { get; private set; }
        public int Code { get; private set; }
        public string Text { get; private set; }

        public Q850Info(int code, CauseCodes causeCode, string text)
        {
            Code = code;
            CauseCode = causeCode;
            Text = text;
        }

        /// <summary>
        /// Any argument that is not a Q850Info, including null, yields false; otherwise the typed
        /// overload decides.
        /// </summary>
        public override bool Equals(object obj)
        {
            Q850Info that = obj as Q850Info;

            if (that == null)
            {
                return false;
            }
            else
            {
                return this.Equals(that);
            }
        }

        /// <summary>
        /// Sums the three field hashes, so equal instances get equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return this.CauseCode.GetHashCode() + this.Code.GetHashCode() + this.Text.GetHashCode();
        }

        /// <summary>
        /// Compares Text by string value, then Code, then CauseCode; all three must match.
        /// </summary>
        public bool Equals(Q850Info other)
        {
            if (ReferenceEquals(other, null) || other.Text != this.Text)
            {
                return false;
            }

            if (other.Code != this.Code)
            {
                return false;
            }

            if (other.CauseCode != this.CauseCode)
            {
                return false;
            }

            return true;
        }
    }
}
