/*
 * Event data for a redirection: its type and target. The string constructor parses the target
 * through DialInfo, and the SIPAddress constructor sets the obsolete Target to the address's user
 * name.
 */
using System;

namespace Ozeki.VoIP
{
	public class RedirectionInfo : EventArgs
	{
		public RedirectionType Type { get; private set; }

		public SIPAddress TargetSIPAddress { get; internal set; }

		[Obsolete]
		public string Target { get; internal set; }

		public RedirectionInfo(RedirectionType type, string target)
		{
			Type = type;
#pragma warning disable 0612
			var dialInfo = new DialInfo(target);
#pragma warning restore 0612
			Target = dialInfo.Dialed;
			TargetSIPAddress = dialInfo.SIPDialed;
		}
		public RedirectionInfo(RedirectionType type, SIPAddress target)
		{
			Type = type;
			TargetSIPAddress = target;
#pragma warning disable 0612
			if (target != null) Target = target.UserName;
#pragma warning restore 0612
		}

		[Obsolete]
		public override string ToString()
		{
			// Falls back to Target when no SIP address is set.
			return TargetSIPAddress != null ? TargetSIPAddress.ToString() : Target;
		}
	}
}
