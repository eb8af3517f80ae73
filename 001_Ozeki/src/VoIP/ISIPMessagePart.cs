namespace Ozeki.VoIP
{
    /// <summary>
    /// SIPMessage partját jelöli.
    /// </summary>
    public interface ISIPMessagePart
    {
        /// <summary>
        /// Az üzenetrész SIP/1.0-s alkotóelemét szolgáltatja.
        /// </summary>
        /// <returns></returns>
        string SIPStringPart();
    }
}
