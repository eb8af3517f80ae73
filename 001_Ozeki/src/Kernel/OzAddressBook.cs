using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// A book of contacts. A refreshable book fills itself again (Refreshing) when it is refreshed.
    /// </summary>
    [DataContract(Namespace = "Ozeki", Name = "OzAddressBook")]
    public class OzAddressBook : OzManagedItemWithName
    {
        readonly List<OzContactDialer> _entries = new List<OzContactDialer>();

        public virtual bool IsRefreshable
        {
            get { return false; }
        }

        public IEnumerable<OzContactDialer> GetItems()
        {
            lock (_entries)
                return _entries.ToArray();
        }

        public void Clear()
        {
            lock (_entries)
                _entries.Clear();
        }

        public void Add(OzContactDialer entry)
        {
            lock (_entries)
                _entries.Add(entry);
        }

        /// <summary>
        /// Fills the book again, when it is refreshable (the engine calls it in autorefresh mode and
        /// when the user asks).
        /// </summary>
        public void Refresh()
        {
            if (IsRefreshable)
                Refreshing();
        }

        protected virtual void Refreshing()
        {
        }

        /// <summary>
        /// Logs that the refresh is done.
        /// </summary>
        protected void CallOnRefreshSuccess(string message)
        {
            OzLogger.Log(OzLogSource.Create(Name ?? GetType().Name), LogLevel.Info, message);
        }

        /// <summary>
        /// Called when the book was loaded or edited; true when the book took care of it.
        /// </summary>
        protected virtual bool HandleOnUpdated(OzUpdateEventType type)
        {
            return true;
        }
    }
}
