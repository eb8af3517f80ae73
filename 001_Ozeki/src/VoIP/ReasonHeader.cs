/*
 * Holds a Reason header as one required ReasonValue plus any further values, written as "Reason: "
 * followed by the values joined with commas. Equality compares the first value directly and the
 * further values structurally.
 */
using Ozeki.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki.VoIP
{
    /// <summary>
    /// This structure represents a Reason header according to RFC3326.
    /// </summary>
    public class ReasonHeader : AbstractExtensionHeader
    {
        public ReasonValue ReasonValue { get; private set; }

        /// <summary>
        /// Holds only the values after the first one, which lives in ReasonValue.
        /// </summary>
        public List<ReasonValue> ReasonValues { get; private set; }

        public ReasonHeader( ReasonValue reasonValue ) : this(reasonValue, null) { }

        public ReasonHeader(
            ReasonValue reasonValue,
            IEnumerable<ReasonValue> additionalReasonValues) :
            base("Reason")
        {
            // A null first value throws ArgumentException, so ReasonValue is never null and
            // SIPStringPart and Equals can use it directly.
            if (reasonValue == null)
                throw new ArgumentException("Parameter reasonValue cannot be null!");

            this.ReasonValue = reasonValue;
            // The further values are copied into a new list, so later changes to the caller's
            // sequence do not affect the header; a null sequence gives an empty list.
            this.ReasonValues = new List<ReasonValue>();

            if (additionalReasonValues != null)
            {
                foreach (var additional in additionalReasonValues)
                {
                    this.ReasonValues.Add(additional);
                }
            }
        }

        public override string SIPStringPart()
        {
            var sb = new System.Text.StringBuilder();

            sb.Append("Reason: ");
            sb.Append(this.ReasonValue.SIPStringPart());

            // For example, values "SIP;cause=600" and "Q.850;cause=16" print as "Reason:
            // SIP;cause=600,Q.850;cause=16".
            foreach (var additionalValue in ReasonValues)
            {
                sb.Append(",");
                sb.Append(additionalValue.SIPStringPart());
            }

            return sb.ToString();
        }

        public override Header Clone()
        {
            // The list itself is new, but its ReasonValue items and the first value are the same
            // instances as in this header.
            var clonedAdditional = new List<ReasonValue>();
            foreach (var item in ReasonValues)
            {
                clonedAdditional.Add(item);
            }

            return new ReasonHeader(this.ReasonValue, clonedAdditional);
        }

        public override bool Equals( object obj )
        {
            var other = obj as ReasonHeader;
            if (other == null)
                return false;
            if (!this.ReasonValue.Equals(other.ReasonValue))
                return false;
            if (!this.ReasonValues.StructuralEquality( other.ReasonValues ))
                return false;
            return true;
        }
    }
}
