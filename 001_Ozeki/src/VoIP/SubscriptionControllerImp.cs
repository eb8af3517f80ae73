namespace Ozeki.VoIP
{
    using Ozeki.Common;

    /// <summary>
    /// Subscription controller that refuses every new subscription, reports no current resource
    /// state and does nothing when a subscription ends.
    /// </summary>
    internal class SubscriptionControllerImp : ISubscriptionController
    {
        public SubscriptionControllerImp(DependencyContainer container)
        { }

        public bool IsAcceptableNewSubscription(INotifier notifier, Subscription subscription)
        {
            return false;
        }

        public string GetCurrentResourceState(INotifier notifier, Subscription subscription)
        {
            return null;
        }

        public void OnSubscriptionTerminated(INotifier notifier, Subscription subscription)
        { }
    }
}
