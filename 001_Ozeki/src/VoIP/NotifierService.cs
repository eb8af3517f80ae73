/*
 * Routes subscription notifications. Notifiers live in a shared NotifierContainer keyed by event
 * type. SendNotify picks the notifier that matches a subscription's event type and passes its
 * content type and the body to the notify-sending user agent.
 */
namespace Ozeki.VoIP
{
    using Ozeki.Common;
    internal class NotifierService : INotifierService
    {
        private NotifierContainer _notifierContainer;
        private INotifySenderUA _notifierUA;

        public NotifierService(DependencyContainer container)
        {
            _notifierContainer = container.Resolve<NotifierContainer>();
            _notifierUA = container.Resolve<INotifySenderUA>();
        }

        public bool RegisterNotifier(INotifier notifier)
        {
            return _notifierContainer.AddNotifier(notifier);
        }

        public bool UnregisterNotifier(INotifier notifier)
        {
            return _notifierContainer.RemoveNotifier(notifier);
        }

        public void SendNotify(SubscriptionInfo subscriptionInfo, string body)
        {
            var notifier = _notifierContainer.GetNotifier(subscriptionInfo.EventType);
            // If no notifier is registered for the event type, the notification is dropped without
            // an error.
            if (notifier == null)
                return;
            _notifierUA.SendNotifyRequest(subscriptionInfo, notifier.ContentType, body);
        }
    }
}
