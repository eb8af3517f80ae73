/*
 * Media channel negotiation states, in a group for the remote side and a group for the local side.
 * Unknown sits at 15, between LocalUnhold and the two direction variants of LocalAccepted.
 */
namespace Ozeki.Media
{
  public enum ChannelState
  {
    RemoteAccepted,
    RemoteRejected,
    RemotePendingSendOnly,
    RemotePendingReceiveOnly,
    RemoteOffer,
    RemoteOfferReceiveOnly,
    RemoteHold,
    RemoteUnhold,
    RemoteCancelled,
    RemoteModifiedReceiveOnly,
    LocalAccepted,
    LocalRejected,
    LocalCancel,
    LocalHold,
    LocalUnhold,
    Unknown,
    LocalAcceptedSendOnly,
    LocalAcceptedReceiveOnly,
  }
}
