/*
 * Connects the SIP subscription layer to notifiers. Each callback converts a Subscription into a
 * SubscriptionInfo through GetSubscriptionInfo and passes it to the given notifier, which makes
 * the accept, current-state and termination decisions.
 */
using Ozeki.Common;
namespace Ozeki.VoIP
{
    internal class SubscriptionController : ISubscriptionController
    {
        private ISIPExtensionRegisterContainer _sipExtensionContainer;

        public SubscriptionController(DependencyContainer container)
        {
            _sipExtensionContainer = container.Resolve<ISIPExtensionRegisterContainer>();
        }

        public bool IsAcceptableNewSubscription(INotifier notifier, Subscription subscription)
        {
            var subscriptionInfo = GetSubscriptionInfo(subscription);
            return notifier.IsAcceptableNewSubscription(subscriptionInfo);
        }

        public string GetCurrentResourceState(INotifier notifier, Subscription subscription)
        {
            var subscriptionInfo = GetSubscriptionInfo(subscription);
            return notifier.GetCurrentResourceState(subscriptionInfo);
        }

        public void OnSubscriptionTerminated(INotifier notifier, Subscription subscription)
        {
            var subscriptionInfo = GetSubscriptionInfo(subscription);
            notifier.OnSubscriptionTerminated(subscriptionInfo);
        }

        public SubscriptionInfo GetSubscriptionInfo(Subscription subscription)
        {
            // The client ID is built from the subscription's transport and account with no auth
            // name. It is used only to find the matching registered extension.
            var clientId = new SIPClientID(subscription.TransportInfo, subscription.Account, null);
            var extension = _sipExtensionContainer.GetExtension(clientId, true);
            var info = subscription.AsSubscriptionInfo();
            // When a registered extension matches, its identity becomes the contact address.
            // Otherwise the info keeps what AsSubscriptionInfo produced.
            if (extension != null)
                info.ContactAddress = extension.InstanceInfo.Identity;
            return info;
        }
    }
}
