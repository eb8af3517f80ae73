/*
 * Identifies a dialog by call ID, local tag and remote tag, and serves as SubscriptionInfo's
 * identity. Two IDs are equal only when all three strings match case-sensitively, and the hash
 * adds the three string hashes.
 */
using System;


namespace Ozeki.VoIP {
	public class SubscriptionInfoID {
		public string CallID { get; private set; }
		public string LocalTag { get; private set; }
		public string RemoteTag { get; private set; }

		public SubscriptionInfoID(string callID, string localTag, string remoteTag) {
			CallID = callID;
			LocalTag = localTag;
			RemoteTag = remoteTag;
		}

		public override bool Equals(object obj) {
			SubscriptionInfoID other = obj as SubscriptionInfoID;
			if (other == null)
				return false;
			if (!other.CallID.Equals(CallID))
				return false;
			if (!other.RemoteTag.Equals(RemoteTag))
				return false;
			if (!other.LocalTag.Equals(LocalTag))
				return false;
			return true;
		}

		public override int GetHashCode() {
			return CallID.GetHashCode() + LocalTag.GetHashCode() + RemoteTag.GetHashCode();
		}
	}
}
