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
        /// The page that manages the subscribers: their list, a field for an address and the
        /// Subscribe / Unsubscribe buttons that add it to the list and remove it.
        /// </summary>
        public OzGPC Admin()
        {
            OzGPC_List page = new OzGPC_List();
            OzGPC_TextArea address = new OzGPC_TextArea("Address", "", "", 1, 40);
            OzGPC_Button subscribe = new OzGPC_Button("Subscribe");
            subscribe.JS.OnClick += (sender, e) =>
            {
                lock (_subscribers)
                    if (address.Value != "" && !_subscribers.Contains(address.Value))
                        _subscribers.Add(address.Value);
            };
            OzGPC_Button unsubscribe = new OzGPC_Button("Unsubscribe");
            unsubscribe.JS.OnClick += (sender, e) =>
            {
                lock (_subscribers)
                    _subscribers.Remove(address.Value);
            };
            OzGPC_List buttons = new OzGPC_List { Orientation = OzListItemType.Horizontal };
            buttons.AddItems(subscribe, unsubscribe);
            page.AddItems(new OzGPC_ItemTable(() =>
            {
                lock (_subscribers)
                    return _subscribers.ToArray();
            }), address, buttons);
            return page;
        }
    }
}
