/*
 * Keeps at most one notifier per event type string in a concurrent dictionary. Adding a second
 * notifier for a type fails, looking up an unknown type returns null, and removal goes by the
 * notifier's event type key.
 */
using System.Collections.Concurrent;

namespace Ozeki.VoIP {
	public class NotifierContainer {
		private ConcurrentDictionary<string, INotifier> _collection;

		public NotifierContainer() {
			_collection = new ConcurrentDictionary<string, INotifier>();
		}

		public bool AddNotifier(INotifier notifier) {
			return _collection.TryAdd(notifier.EventType, notifier);
		}

		public INotifier GetNotifier(string eventType) {
			INotifier notifier;
			_collection.TryGetValue(eventType, out notifier);

			return notifier;
		}

		public bool RemoveNotifier(INotifier notifier) {
			INotifier removed;
			return _collection.TryRemove(notifier.EventType, out removed);
		}
	}
}
