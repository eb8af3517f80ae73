using System;
using Ozeki.Media;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Event data for a received ACK request
    /// </summary>
    public class AckArgs : EventArgs, ICallRequestArgs
    {
        /// <summary>
        /// Gets or sets the media description carried by the ACK
        /// </summary>
        public MediaDescription MediaDescription { get; set; }

        /// <summary>
        /// Gets or sets the CSeq number of the ACK
        /// </summary>
        public int CSeq { get; set; }

        /// <summary>
        /// Gets or sets the Call-ID of the ACK
        /// </summary>
        public string CallID { get; set; }

        /// <summary>
        /// Gets or sets the optional headers of the ACK
        /// </summary>
        public CallOptionalHeaders Details { get; set; }

        /// <summary>
        /// Gets the request method
        /// </summary>
        public string Method
        {
            // Fixed method name; ICallRequestArgs consumers use it to tell request types apart.
            get { return "ACK"; }
        }
    }
}
