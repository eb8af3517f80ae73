namespace Ozeki.VoIP
{
    using Ozeki.Common;
    using Ozeki.Media;
    using Ozeki.Network;

    /// <summary>
    /// Contains all information, properties and methods of a SIP call
    /// </summary>
    public interface IBaseCall : IOzBaseCall
    {
        /// <summary>
        /// Gets the owner of this call.
        /// </summary>
        IExtensionBase Owner { get;}

        /// <summary>
        /// Gets the dial information of this call.
        /// </summary>
        DialInfo DialInfo { get;}
    }

    /// <summary>
    /// Internal hooks the call raises toward its owner for redirection, session state changes,
    /// transfers, re-INVITEs and sent messages.
    /// </summary>
    internal interface ICallEventInvocatorBase
    {
        void OnRedirected(RedirectionInfo redirectionInfo);
        /// <summary>
        /// A status code of 0 and a null reason phrase are the defaults when the state change
        /// carries no SIP response.
        /// </summary>
        void OnChangeSessionState(CallParty callParty, SessionState newState, int statusCode = 0, string reasonPhrase = null);
        /// <summary>
        /// The attended transfer request names three calls: the transferor, the transferee and the
        /// transfer target.
        /// </summary>
        void OnAttendedTransferRequest(ISessionCall transferor, ISessionCall transferee, ISessionCall target);
        void OnBlindTransferRequest(ISessionCall transferor, ISessionCall transferee, BlindTransferArgs target);
        void OnReInviteRequested(CallParty callParty, ISessionCall call, InviteArgs args);
        void OnMessageSent(Message e);
    }
}
