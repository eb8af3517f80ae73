/*
 * Declares call-level BYE handling, with a ByeReceived event and two SendBye forms, plus a
 * user-agent hook that sends BYE within a given dialog.
 */
namespace Ozeki.VoIP
{
    using System;

    public interface IByeManager
    {
        event EventHandler<ByeRequestArgs> ByeReceived;

        bool SendBye();

        bool SendBye(ByeRequestArgs args);
    }

    public interface IByeSenderUA
    {
        bool SendBye(IUserAgentInstance owner, DialogID dialogID, SIPCallBasicInfo callDetails, ByeRequestArgs args);
    }
}
