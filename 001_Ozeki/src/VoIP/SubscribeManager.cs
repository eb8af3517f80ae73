/*
 * Thin adapter that creates SIP subscriptions for one line and passes subscribe and unsubscribe
 * requests to the resolved ISubscribeSenderUA. A new subscription takes the line's identity,
 * contact and transport from InstanceInfo at the moment Create is called; nothing is kept here.
 */
namespace Ozeki.VoIP
{
    public class SubscribeManager : SIPUAManagerBase, ISubscribeManager
    {
        ISubscribeSenderUA _subscriberUA;

        public SubscribeManager(SIPUAManagerBaseArgs args) : base(args)
        {
            _subscriberUA = DependencyContainer.Resolve<ISubscribeSenderUA>();
        }

        public Subscription Create(string eventType, string phoneNumber = "")
        {
            //create a new subscription
            return _subscriberUA.CreateNewSubscription(UAInstance, InstanceInfo.Identity, InstanceInfo.Contact, InstanceInfo.Transport, eventType, phoneNumber);
        }

        public void Subscribe(Subscription subscription)
        {
            _subscriberUA.SendInitialSubscribeRequest(subscription);
        }

        public void Unsubscribe(Subscription subscription)
        {
            _subscriberUA.Unsubscribe(subscription);
        }
    }
}
