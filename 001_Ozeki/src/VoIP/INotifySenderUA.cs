/*
 * Creates a subscription within a dialog for an event type and expiry, and sends NOTIFY requests
 * by subscription or by subscription info, with optional content type and body.
 */
namespace Ozeki.VoIP
{
    using Ozeki.Network;

    public interface INotifySenderUA
    {
        Subscription CreateSubscription(IUserAgentInstance owner, DialogID dialogID, SIPAddress account, SIPAddress contact, TransportInfo transportInfo, string eventType, int expires);

        void SendNotifyRequest(SubscriptionInfo subscriptionInfo, string contentType = null, string body = null);

        void SendNotifyRequest(Subscription subscription, string contentType = null, string body = null);
    }
}
