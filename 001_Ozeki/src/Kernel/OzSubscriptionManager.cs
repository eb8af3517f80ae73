using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// The addresses that subscribed to a connection's notifications (the GUI subscribes them); a
    /// notification goes from the connection to each.
    /// </summary>
    public class OzSubscriptionManager
    {
        readonly OzC_Chat _owner;
        readonly List<string> _subscribers = new List<string>();

        public OzSubscriptionManager(OzC_Chat owner)
        {
            _owner = owner;
        }

        public void Out_ToSubscribers(string text)
        {
            string[] subscribers;
            lock (_subscribers)
                subscribers = _subscribers.ToArray();
            foreach (var subscriber in subscribers)
                _owner.Out_ToSubscriber(subscriber, text);
        }

        /// <summary>
        /// The list of the subscribers.
        /// </summary>
        public OzGPC Admin()
        {
            return new OzGPC_ItemTable(() =>
            {
                lock (_subscribers)
                    return _subscribers.ToArray();
            });
        }
    }
}
