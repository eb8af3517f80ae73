/*
 * Gives a call's managers an internal view of a SIP call: its dialog identity and initial INVITE
 * transaction, user ID, current media description, a shared sync object, the dependency container,
 * state manager, request scheduler, request containers and event queue. It also provides helpers
 * to build a local contact and to convert INVITE headers.
 */
namespace Ozeki.VoIP
{
    using Ozeki.Common;
    using Ozeki.Media;
    using Ozeki.Network;

    public interface IInternalSIPCall
    {
        PendingDialogID PendingDialogID { get; set; }
        DialogID DialogID { get; set; }

        SIPCallBasicInfo BasicInfo { get; }

        TransactionID InitialInviteTransactionID { get; set; }

        ILog Logger { get; }

        MediaDescription MediaDescription { get; }

        object Sync { get; }

        string UserID { get; }

        DependencyContainer DependencyContainer { get; }

        CallStateManager CallStateManager { get; }

        CallRequestScheduler CallRequestScheduler { get; }

        CallRequestTaskContainer RequestContainer { get; }

        SIPCallRequestTaskContainer SIPRequestContainer { get; }

        CallEventQueue EventQueue { get; }

        CallState CallState { get; }

        void UpdateMediaDescription(MediaDescription mediaDescription);

        SIPAddress CreateLocalContact(string ownerID);

        InviteArgs ConvertInviteHeaders(InviteHeaders headers);
    }

    /// <summary>
    /// Creates an outgoing session call from a server SIP client and its dial parameters.
    /// </summary>
    internal interface IInternalSIPCallFactory
    {
        ISessionCall CreateOutgoingCall(IPBXSIPClient owner, DialParameters dialParams);
    }
}
