/*
 * Event data that pairs an INFO payload with the dialog it arrived on.
 */
using System;

namespace Ozeki.VoIP
{
	public class InfoRequestArgs : EventArgs
	{
		public DialogID DialogID { get; set; }
		public InfoData Package { get; set; }
	}
}
