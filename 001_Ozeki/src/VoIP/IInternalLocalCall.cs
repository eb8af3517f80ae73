namespace Ozeki.VoIP
{
    using Ozeki.Common;
    using Ozeki.Media;

    /// <summary>
    /// Internal state shared by the parts of a local call: sequencing, DTMF, media, scheduling and
    /// transfer.
    /// </summary>
    public interface IInternalLocalCall
    {
        string CallID { get; }

        bool IsIncoming { get; }
        
        SIPAddress OtherParty { get; }

        CallState CallState { get; }

        DialParameters DialParams { get; set; }

        IExtensionBase Owner { get; }

        /// <summary>
        /// Lock object shared by the parts of the call.
        /// </summary>
        object Sync { get; }

        LocalTransferParams TransferParams { get; }

        CallRequestTaskContainer RequestContainer { get; }

        CallRequestScheduler CallRequestScheduler { get; }

        CallStateManager CallStateManager { get; }

        CSequencer CSequencer { get; }

        DtmfManager DtmfManager { get; }

        IMediaSession MediaSession { get; }

        AbstractCallMediaManager InternalMediaManager { get; }

        ILog Logger { get; }

        /// <summary>
        /// Local CSeq value that has already been checked.
        /// </summary>
        int CheckedLocalCSeq { get; set; }

        UserSIPInfo OtherPartyInfo { get; set; }

        /// <summary>
        /// Sets the other party from a SIP address.
        /// </summary>
        void SetOtherParty(SIPAddress address);

        void OnRedirected(RedirectionInfo args);

        void OnForwarding(DiversionInfo diversionInfo);

        void OnAnswering();
        
        /// <summary>
        /// Gets the optimal reason phrase of a response.
        /// </summary>
        /// <param name="code">The status code.</param>
        /// <param name="customReasonPhrase">A custom reason phrase of the response.</param>
        /// <returns>A string that represent the optimal reason phrase of the response.</returns>
        string GetReasonPhrase(int code, string customReasonPhrase = null);
    }
}
