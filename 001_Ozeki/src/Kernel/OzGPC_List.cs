/*
 * Holds GUI parts that are laid out in a row or a column. Parts are added under a lock on the
 * inner list, and readers get a copy of it. So drawing and disposing walk a snapshot while other
 * threads may still add parts.
 */
using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// GUI parts in a row or a column.
    /// </summary>
    public class OzGPC_List : OzGPC
    {
        readonly List<OzGPC> _items = new List<OzGPC>();

        public string ColumnWidth { get; set; }
        public OzListItemType Orientation { get; set; }
        public string ItemDistance { get; set; }

        internal IEnumerable<OzGPC> Items
        {
            // Returns a copy taken under the lock, so a caller can enumerate it while another
            // thread adds parts without the enumeration failing.
            get { lock (_items) return _items.ToArray(); }
        }

        public void Add(OzGPC item)
        {
            lock (_items)
                _items.Add(item);
        }

        public void AddItems(params OzGPC[] items)
        {
            lock (_items)
                _items.AddRange(items);
        }

        /// <summary>
        /// Adds a list of the given kind holding the content.
        /// </summary>
        public T Add<T>(OzGPC content) where T : OzGPC_List, new()
        {
            // The new list of kind T holds only the content and is itself appended here; Add_Title
            // uses this to wrap a label in a section title.
            var list = new T();
            list.Add(content);
            Add(list);
            return list;
        }

        public OzGPC_SectionTitle Add_Title(string text, string width, string height)
        {
            return Add<OzGPC_SectionTitle>(new OzGPC_Label(text));
        }

        public static OzGPC_Label Add_Label(OzGPC_List list, string text, string width, string height)
        {
            var label = new OzGPC_Label(text);
            label.CSS.Box.Width = width;
            label.CSS.Box.Height = height;
            list.Add(label);
            return label;
        }

        public override void Dispose()
        {
            // Each child in the snapshot is disposed before the list's own base cleanup runs.
            foreach (var item in Items)
                item.Dispose();
            base.Dispose();
        }
    }
}
