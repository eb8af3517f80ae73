/*
 * Registers and unregisters notifiers, and sends a NOTIFY body to a given subscription.
 */
namespace Ozeki.VoIP
{
    public interface INotifierService
    {
        bool RegisterNotifier(INotifier notifier);

        bool UnregisterNotifier(INotifier notifier);

        void SendNotify(SubscriptionInfo subscriptionInfo, string body);
    }
}
