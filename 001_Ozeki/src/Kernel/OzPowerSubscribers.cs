namespace Ozeki
{
    /// <summary>
    /// The power of a connection to send its notifications to subscribers.
    /// </summary>
    public class OzPowerSubscribers
    {
        public OzSubscriptionManager SubscriptionManager { get; }

        public OzPowerSubscribers(OzC_Chat owner)
        {
            SubscriptionManager = new OzSubscriptionManager(owner);
        }
    }
}
