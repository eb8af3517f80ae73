namespace Ozeki.VoIP
{
    /// <summary>
    /// <para>Contains the properties and methods that are needed to manage the SIP server client.</para>
    /// </summary>
    public interface IPBXSIPClient : IExtensionBase, IUserAgentInstance, ISIPClientCommon
    {
        /// <summary>
        /// Gets the <see cref="IOptionsManager"/> object that contains the options-related properties and methods of the session.
        /// </summary>
        IOptionsManager Options { get;}

        /// <summary>
        /// Builds the SIP address used as dial information for a user ID.
        /// </summary>
        SIPAddress GetDialInfoSIPAddress(string userID);

        /// <summary>
        /// Connects a call to the caller's call.
        /// </summary>
        void OnCalled(ISessionCall call, ISessionCall caller);
    }
}
