using System;
using System.Linq;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Encapsulates the response by a SIP Proxy Server to an event that processes a SIP message. It implements <see cref="Ozeki.VoIP.ICallResponse"/> that contains general parameters of the responses.
    /// </summary>
    public class SIPResponseArgs : EventArgs, ICallResponse
    {
        /// <summary>
        /// The SIP response status code.
        /// </summary>
        public int StatusCode { get; set; }

        /// <summary>
        /// Native reason for the SIP response given by the server.
        /// </summary>
        public string ReasonPhrase { get; set; }

        /// <summary>
        /// The request error calculated from the status code. 
        /// </summary>
        public SIPRequestError Error { get; set; }
        
        public int CSeq { get; set; }
        
        public string CallID { get; set; }

        /// <summary>
        /// Initializes a new instance of the SIPResponseArgs class with no parameters.
        /// </summary>
        public SIPResponseArgs()
        {
            
        }

        /// <summary>
        /// Initializes a new instance of the SIPResponseArgs class with the given status code.
        /// </summary>
        /// <param name="statusCode">Sets the statusCode of the response args.</param>
        public SIPResponseArgs(int statusCode)
        {
            this.StatusCode = statusCode;
        }

        /// <summary>
        /// Returns true if the response status code is between 100 and 200.
        /// </summary>
        /// <returns>True if the response status code is between 100 and 200. </returns>
        public virtual bool IsProvisional()
        {
            // Unlike the response helpers these bounds are inclusive of 100, so 100 to 199 count
            // as provisional.
            return StatusCode >= 100 && StatusCode < 200;
        }

        /// <summary>
        /// Returns true if the response status code is between 200 and 300.
        /// </summary>
        /// <returns>True if the response status code is between 200 and 300.</returns>
        public virtual bool IsSuccessful()
        {
            return StatusCode >= 200 && StatusCode < 300;
        }

        /// <summary>
        /// Returns true if the response status code is between 300 and 400.
        /// </summary>
        /// <returns>Ture if the response status code is between 300 and 400.</returns>
        public virtual bool IsRedirection()
        {
            return StatusCode >= 300 && StatusCode < 400;
        }

        /// <summary>
        /// Updates the SIPResponse class with the given Response object computed from a received SIP response message.
        /// </summary>
        /// <param name="resp">SIP response object that represents the received SIP response</param>
        public virtual void SetFromSIPMessage(Response resp)
        {
            this.StatusCode = resp.StatusLine.StatusCode;
            this.ReasonPhrase = resp.StatusLine.ReasonPhrase;
            // Throws if the response has no CSeq or Call-ID.
            this.CSeq = resp.CSeq.Value;
            this.CallID = resp.CallID.Value;
            // The error is derived from the status code using the same mapping as
            // FromResponseCode.
            this.Error = SIPRequestErrorEx.FromSIPMessage(resp);
        }

        /// <summary>
        /// Updates the SIPResponse class with the given status code.
        /// </summary>
        /// <param name="statusCode">SIP response status code</param>
        public void SetFromStatusCode(int statusCode)
        {
            this.StatusCode = statusCode;
            // Reason phrase, CSeq and Call-ID are left as they were.
            this.Error = SIPRequestErrorEx.FromResponseCode(statusCode);
        }
    }
}
