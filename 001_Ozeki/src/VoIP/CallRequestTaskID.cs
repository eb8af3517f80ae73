using System;
using System.Collections.Concurrent;

namespace Ozeki.VoIP
{
	/// <summary>
	/// Container class to store a CSeq-CallID-Request Method pair of call request task info used in <see cref="CallRequestTaskContainer"/>.
	/// </summary>
	public class CallRequestTaskID
	{
		/// <summary>
		/// Represents the SIP Request Method.
		/// </summary>
		public string Method { get; set; }

		/// <summary>
		/// Represents the SIP CSeq number.
		/// </summary>
		public int CSeq { get; set; }

        /// <summary>
        /// Represents the SIP Call-ID value of a session.
        /// </summary>
        public string CallID { get; set; }

        /// <summary>
        /// Represents if this request is sent (client) or received (server).
        /// </summary>
        public bool SendRequest { get; set; }

		/// <summary>
		/// Constructs the container with the fields specified.
		/// </summary>
		/// <param name="method"></param>
		/// <param name="cSeq"></param>
		/// <param name="callID"></param>
		public CallRequestTaskID(string method, int cSeq, string callID, bool send)
		{
			// CallID is normalized to empty so hashing never hits null. Method is not normalized,
			// and a null Method makes GetHashCode throw.
			Method = method;
			CSeq = cSeq;
			CallID = callID ?? string.Empty;
            SendRequest = send;
		}

		/// <summary>
		/// Serves as a hash function for a particular type.
		/// </summary>
		/// <returns>A hash code for the current <see cref="T:System.Object"/>.</returns>
		public override int GetHashCode()
		{
			// Uses the same four fields as Equals, so equal IDs hash alike.
			return CSeq.GetHashCode() + CallID.GetHashCode() + Method.GetHashCode() + SendRequest.GetHashCode();
		}

		/// <summary>
		/// Determines whether the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>.
		/// </summary>
		/// <param name="obj">The object to compare with the current object.</param>
		/// <returns>
		/// True if the specified object  is equal to the current object; otherwise, false.
		/// </returns>
		public override bool Equals(object obj)
		{
			var other = obj as CallRequestTaskID;
			if (other == null)
			{
				return false;
			}

			// Method is compared as an exact, case-sensitive string.
			if (this.Method != other.Method)
			{
				return false;
			}

            if (this.CSeq != other.CSeq)
			{
				return false;
			}

            if (this.CallID != other.CallID)
			{
				return false;
			}

			// A sent and a received request with the same method, CSeq and Call-ID are different
			// keys.
			if (this.SendRequest != other.SendRequest)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Returns a string that represents the current object.
		/// </summary>
		/// <returns>
		/// A string that represents the current object.
		/// </returns>
		public override string ToString()
		{
			// SendRequest is not included in the text.
			return string.Format("{0} {1}-{2}", Method, CSeq, CallID);
		}
	}
}
