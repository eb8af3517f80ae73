namespace Ozeki.VoIP
{
    /// <summary>
    /// Contains the invite request-related methods needed for IPBX applications.
    /// </summary>
    internal interface IPBXOutgoingCallFactory
    {
        /// <summary>
        /// Creates an outgoing SIP call through SIP to the target client.
        /// </summary>
        /// <param name="extension">The SIP client that is used for sending the INVITE request.</param>
        /// <param name="dialParams">The parameters that are needed to dial.</param>
        /// <returns>The call instance if the operation completed successfully, otherwise null.</returns>
        ISessionCall CreateOutgoingSIPCall(IPBXSIPClient extension, DialParameters dialParams);

        /// <summary>
        /// Creates a new server call to the specified extension.
        /// </summary>
        /// <param name="extension">The extension that is used for creating this call.</param>
        /// <param name="dialParams">The parameters that are needed to dial.</param>
        /// <returns>Returns with a IPBXSessionCall instance if the call is succesfully created, otherwise null.</returns>
        IPBXSessionCall CreateOutgoingServerCall(IExtensionBase extension, DialParameters dialParams);
    }
}
