namespace Ozeki.VoIP
{
	/// <summary>
	/// RFC2833 is 0, so it is the mode of an unset field.
	/// </summary>
	public enum DtmfSignalingMode
	{
		/// <summary>
		/// RFC 2833_3.0 specifies the way in which DTMF digits and other line
		/// events, such as hook flash, may be transmitted over packet networks
		/// as part of an RTP media stream supporting low-bandwidth end-user
		/// terminals
		/// </summary>
		RFC2833,
		/// <summary>
		/// Digits are sent as SIP INFO requests, outside the media stream.
		/// </summary>
		SIPINFO,
        /// <summary>
        /// DTMF is recieved inband with audio (For mostly old PBXs or non RFC2833 conform devices)
        /// </summary>
        InBand,
        /// <summary>
        /// Automatically switching to InBand if a RFC2833 event is coming 
        /// </summary>
        Auto
	}
}
