/*
 * Serves one event type: it gives its content type, decides whether to accept a new subscription,
 * supplies the current resource state, and is told when a subscription ends.
 */
namespace Ozeki.VoIP
{
    public interface INotifier
    {
        string EventType { get; }

        string ContentType { get; }

        bool IsAcceptableNewSubscription(SubscriptionInfo subscriptionInfo);

        string GetCurrentResourceState(SubscriptionInfo subscriptionInfo);

        void OnSubscriptionTerminated(SubscriptionInfo subscriptionInfo);
    }
}
