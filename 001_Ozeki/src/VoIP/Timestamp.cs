using Ozeki.Common;
using Ozeki.Media;
using System;
using System.Linq;

namespace Ozeki.VoIP {
	/// <summary>
	/// Timestamp header class. 
	/// </summary>
	internal sealed class Timestamp : Header, ISIPCloneable<Timestamp> {

		/// <summary>
		/// Gets the TimeStamp.
		/// </summary>
		public OzTuple<int, int?> Time { get; private set; }

		/// <summary>
		/// Gets the Delay TimeStamp.
		/// </summary>
		public OzTuple<int?, int?> Delay { get; private set; }


		/// <summary>
		/// Both tuples are rebuilt from their items, so the copy shares no tuple instances with the
		/// original.
		/// </summary>
		internal Timestamp(Timestamp other) {
			Time = new OzTuple<int, int?>(other.Time.Item1, other.Time.Item2);
			Delay = new OzTuple<int?, int?>(other.Delay.Item1, other.Delay.Item2);
		}
		/// <summary>
		/// Initializes a Timestamp SIP header using the provided time and delay values.
		/// </summary>
		public Timestamp(OzTuple<int, int?> T, OzTuple<int?, int?> D) {
			// The tuples are stored as given; SIPClone copies them through the other constructor.
			Time = T; Delay = D;
		}


		/// <summary>
		/// See abstract base class.
		/// </summary>
		public override HeaderType HeaderType { get { return VoIP.HeaderType.Timestamp; } }
	    /// <summary>
	    /// See abstract base class.
	    /// </summary>
	    public override string SIPStringPart() {
			var stb = new System.Text.StringBuilder();
			stb.Append("Timestamp: ");
			// The optional second item is written after a dot, for example 54 and 3 give "54.3".
			stb.Append(Time.Item1); if (Time.Item2.HasValue) { stb.Append('.').Append(Time.Item2); }
			// No delay is written without its first item, even if the second item is set.
			if (Delay.Item1.HasValue == false) { return stb.ToString(); }
			stb.Append(' ');
			// The delay follows the time after one space, for example "Timestamp: 54.3 1.5".
			stb.Append(Delay.Item1); if (Delay.Item2.HasValue) { stb.Append('.').Append(Delay.Item2); }
			return stb.ToString();
		}
		/// <summary>
		/// Creates a new independent Timestamp header object that is an exact
		/// copy of this one. 
		/// </summary>
		public Timestamp SIPClone() {
			return new Timestamp(this);
		}
		/// <summary>
		/// Clones this object.
		/// </summary>
		public override Header Clone() {
			return SIPClone();
		}

		/// <summary>
		/// Compares this Timestamp header to another one for equality.
		/// Checks the Time and Delay fields.
		/// </summary>
		public override bool Equals(object obj) {
			Timestamp other = obj as Timestamp;
			if (other == null) { return false; }
			// Equality depends on OzTuple.Equals for both the time and the delay.
			if (!Time.Equals(other.Time)) { return false; }
			if (!Delay.Equals(other.Delay)) { return false; }
			return true;

		}
	}
}
