/*
 * Event data carrying a CallError value and a reason text, both set only by the constructor.
 */
using System;

namespace Ozeki.VoIP
{
	public class CallErrorEventArgs : EventArgs
	{
		public CallError CallError { get; private set; }
		public string Reason { get; private set; }

		public CallErrorEventArgs(CallError error, string reason)
		{
			CallError = error;
			Reason = reason;
		}
	}
}
