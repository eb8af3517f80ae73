using System;
using Ozeki.Common;
using Ozeki.Media;


namespace Ozeki.VoIP {
	/// <summary>
	/// RetryAfter header class. 
	/// </summary>
    internal sealed class RetryAfter : Header, ISIPCloneable<RetryAfter> {

		/// <summary>
		/// Gets the RetryAfter time.
		/// </summary>
		public int DeltaSeconds { get; private set; }

		/// <summary>
		/// Gets the RetryAfter comment.
		/// </summary>
		public string Comment { get; private set; }

		/// <summary>
		/// Gets the RetryAfter params.
		/// </summary>
		public System.Collections.Generic.IEnumerable<GenericParam> RetryParam { get; private set; }

		/// <summary>
		/// Initializes a RetryAfter SIP header using the provided delta seconds, comment and retry parameters.
		/// </summary>
		public RetryAfter(int ds, string comment, System.Collections.Generic.IEnumerable<GenericParam> rpm) {
			DeltaSeconds = ds;
			Comment = comment;
			RetryParam = rpm;
		}

		/// <summary>
		/// See abstract base class.
		/// </summary>
		public override HeaderType HeaderType { get { return VoIP.HeaderType.RetryAfter; } }
		/// <summary>
		/// See abstract base class.
		/// </summary>
		public override string SIPStringPart() {
			// A null parameter list gets this branch because FirstSepPrintList is not called on a
			// null list.
			if (RetryParam == null) {
				// The comment is wrapped in parentheses after a space, for example
				// "Retry-After:120 (busy)".
				return "Retry-After:" + DeltaSeconds.ToString() + (Comment == null ? "" : " (" + Comment + ")");
			}

			return "Retry-After:" + DeltaSeconds.ToString() + (Comment == null ? "" : " (" + Comment + ")") + RetryParam.FirstSepPrintList(';');
		}
		/// <summary>
		/// Creates a new independent RetryAfter header object that is an exact
		/// copy of this one. 
		/// </summary>
		public RetryAfter SIPClone() {
			// RetryParam is passed to SIPCloneEnum even when it is null.
			return new RetryAfter(DeltaSeconds, Comment,RetryParam.SIPCloneEnum());
		}
		/// <summary>
		/// Clones this object.
		/// </summary>
		public override Header Clone() {
			return SIPClone();
		}

		/// <summary>
		/// Compares this RetryAfter header to another one for equality.
		/// Checks the DeltaSeconds, Comment, and RetryParam fields.
		/// </summary>
		public override bool Equals(object obj) {
			RetryAfter other = obj as RetryAfter;
			if (other == null) { return false; }
			if (!DeltaSeconds.Equals(other.DeltaSeconds)) { return false; }
			// The static string.Equals lets two null comments compare equal.
			if (!string.Equals(Comment, other.Comment)) { return false; }
			// Parameters are compared in order.
			if (!EnumUtils.StructuralEquality(RetryParam, other.RetryParam)) { return false; }
			return true;

		}
	}
}
