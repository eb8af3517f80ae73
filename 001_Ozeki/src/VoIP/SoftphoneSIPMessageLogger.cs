namespace Ozeki.VoIP
{
    /// <summary>
    /// Softphone side of the user agent's message hooks. The softphone has no host to tell; its
    /// SIP messages reach SIPMessageLogger through the transport layer's log codes.
    /// </summary>
    internal class SoftphoneSIPMessageLogger : ISIPMessageLogger
    {
        public void HandleReceivedMessage(SIPMessage msg)
        {
        }

        public void HandleSentMessage(SIPMessage msg)
        {
        }
    }
}
