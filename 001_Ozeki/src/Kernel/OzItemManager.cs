using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// Keeps items by their ID. An item is taken only if every constraint added to the manager
    /// allows it.
    /// </summary>
    public class OzItemManager<T> where T : OzManagedItem
    {
        readonly List<T> _items = new List<T>();
        readonly List<OzConstraint<T>> _constraints = new List<OzConstraint<T>>();

        protected OzLogSource LogSource
        {
            get { return OzLogSource.Create(GetType().Name); }
        }

        /// <summary>
        /// The item with the given ID, or null.
        /// </summary>
        public T this[string id]
        {
            get
            {
                lock (_items)
                    return _items.FirstOrDefault(x => x.ID == id);
            }
        }

        public IEnumerable<T> GetItems()
        {
            lock (_items)
                return _items.ToArray();
        }

        public OzItemSelector<T> Select()
        {
            return new OzItemSelector<T>(GetItems());
        }

        public void AddConstraint(OzConstraint<T> constraint)
        {
            lock (_items)
            {
                constraint.ItemManager = this;
                _constraints.Add(constraint);
            }
        }

        /// <summary>
        /// Adds an item that the user may edit but not delete. Returns false, and logs the
        /// constraint's text, when a constraint refuses it.
        /// </summary>
        public bool AddProtectedModifiableItem(T item)
        {
            return add(item);
        }

        /// <summary>
        /// Adds an item that the user may neither edit nor delete; as AddProtectedModifiableItem.
        /// </summary>
        public bool AddProtectedItem(T item)
        {
            return add(item);
        }

        /// <summary>
        /// Puts the item in the place of the one with its ID, or adds it when there is none.
        /// </summary>
        public void AddOrUpdate(T item)
        {
            lock (_items)
            {
                var index = _items.FindIndex(x => x.ID == item.ID);
                if (index >= 0)
                {
                    _items[index] = item;
                    return;
                }
            }
            add(item);
        }

        /// <summary>
        /// Adds an item loaded from the saved settings.
        /// </summary>
        protected bool AddLoaded(T item)
        {
            return add(item, OzCreateAction.Loaded);
        }

        /// <summary>
        /// Takes the changed settings of an item; false, with the constraint's text logged, when a
        /// constraint refuses them.
        /// </summary>
        public bool Update(T item)
        {
            lock (_items)
            {
                foreach (var constraint in _constraints)
                {
                    if (!constraint.Update(item))
                    {
                        OzLogger.Log(LogSource, LogLevel.Warning, "Cannot update " + item + ": " + constraint);
                        return false;
                    }
                }
            }
            Updated(item);
            return true;
        }

        /// <summary>
        /// Called when an item was taken, made new or loaded.
        /// </summary>
        protected virtual void Added(T item, OzCreateAction createAction)
        {
        }

        /// <summary>
        /// Called when an item's changed settings were taken.
        /// </summary>
        protected virtual void Updated(T item)
        {
        }

        /// <summary>
        /// The list of the items for the GUI.
        /// </summary>
        public OzGPC Admin()
        {
            return new OzGPC_ItemTable(() => GetItems());
        }

        /// <summary>
        /// An item without a name is named after its type; once taken, it sets itself up.
        /// </summary>
        bool add(T item, OzCreateAction createAction = OzCreateAction.Created)
        {
            var named = item as OzManagedItemWithName;
            if (named != null && string.IsNullOrEmpty(named.Name))
                named.Name = item.CreateName(item.GetType());
            if (!addChecked(item))
                return false;
            item.InitLoadedOrCreated(createAction);
            Added(item, createAction);
            return true;
        }

        bool addChecked(T item)
        {
            lock (_items)
            {
                foreach (var constraint in _constraints)
                {
                    if (!constraint.Add(item))
                    {
                        OzLogger.Log(LogSource, LogLevel.Warning, "Cannot add " + item + ": " + constraint);
                        return false;
                    }
                }
                _items.Add(item);
                return true;
            }
        }
    }
}
