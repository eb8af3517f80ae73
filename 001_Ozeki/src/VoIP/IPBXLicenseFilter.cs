namespace Ozeki.VoIP
{
    /// <summary>
    /// IPBX license filter
    /// </summary>
    internal interface IPBXLicenseFilter
    {
        /// <summary>
        /// Filters incoming calls
        /// </summary>
        /// 
        /// <param name="call">SIP call object</param>
        ISessionCall FilterIncomingCall(ISessionCall call);

        /// <summary>
        /// Filters outgoing calls
        /// </summary>
        /// 
        /// <param name="call">SIP call object</param>
        /// <param name="dialParams">SIP dial parameters</param>
        ISessionCall FilterOutgoingCall(ISessionCall call, DialParameters dialParams);
    }
}
