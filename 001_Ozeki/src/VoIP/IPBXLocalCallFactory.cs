namespace Ozeki.VoIP
{
    /// <summary>
    /// LocalCall factory for IPBX
    /// </summary>
    public interface IPBXLocalCallFactory
    {
        /// <summary>
        /// Creates outgoing IPBXSessionCall
        /// </summary>
        IPBXSessionCall CreateOutgoingServerCall(IExtensionBase extension, DialParameters dialParams, bool sendRinging = true);
        /// <summary>
        /// Creates incoming IPBXSessionCall
        /// </summary>
        IPBXSessionCall CreateIncomingServerCall(IExtensionBase extension, DialParameters dialParams);
    }

}
