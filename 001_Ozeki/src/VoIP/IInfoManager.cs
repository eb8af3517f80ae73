/*
 * Sends INFO requests and responses to them, and raises events for received INFO requests and
 * responses. The user-agent hook sends INFO data within an existing dialog.
 */
namespace Ozeki.VoIP
{
    using System;

    public interface IInfoManager
    {
        event EventHandler<SIPInfoResponse> ResponseReceived;
        event EventHandler<InfoRequestArgs> InfoReceived;

        bool SendInfo(InfoRequestArgs args);
        void SendResponse(SIPInfoResponse args);
    }

    public interface IInfoSenderUA
    {
        bool SendINFORequest(IUserAgentInstance owner, DialogID dialogID, InfoData data);
    }
}
