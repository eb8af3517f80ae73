using Ozeki.Common;
using System;
using System.Collections.Generic;

namespace Ozeki.VoIP
{
	/// <summary>
	/// A class that contains all the necessary instant message information for SIP MESSAGE request.
	/// </summary>
	public class SIPInstantMessageRequestArgs : EventArgs
	{
		public DialogIDs DialogIDs { get; set; }

		public InstantMessage Message { get; set; }
	}

    /// <summary>
    /// A class that contains all the necessary instant message response information such
    /// as status code or protocol specific error and the sent message itself.
    /// </summary>
    public class SIPInstantMessageResult : SIPResponseArgs
    {
        /// <summary>
        /// True if the response was successful.
        /// </summary>
        public bool Delivered { get; internal set; }

        /// <summary>
        /// The sent instant message.
        /// </summary>
        public InstantMessage SentMessage { get; internal set; }

        /// <summary>
        /// Contains all the accepted content types by the recipient, if the response was successful.
        /// </summary>
        public List<string> SupportedContentTypes { get; internal set; }

        public SIPInstantMessageResult()
            :base()
        {
            // This list starts empty and is replaced only when the response lists accepted types.
            this.SupportedContentTypes = new List<string>();
        }
    }
}
