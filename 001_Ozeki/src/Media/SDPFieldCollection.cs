/*
 * Groups several fields of one kind so they print as consecutive lines, each item rendering itself
 * in list order. The wrapped list is exposed through Collection, so changes made there show in the
 * printed output.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ozeki.Media
{
    internal class SDPFieldCollection<T> : SDPField, Ozeki.Common.IContainer<T>
    {
        public SDPFieldCollection()
        {
            _fields = new List<T>();
        }

        /// <summary>
        /// Keeps the passed list itself, so the caller and this collection share it; the
        /// IEnumerable overload copies instead.
        /// </summary>
        public SDPFieldCollection(List<T> fieldList)
        {
            _fields = fieldList;
        }

        public SDPFieldCollection(IEnumerable<T> fieldList)
        {
            _fields = fieldList.ToList();
        }

        public void AddItem(T item)
        {
            _fields.Add(item);
        }

        public void RemoveItem(T item)
        {
            _fields.Remove(item);
        }

        public T Find(T item)
        {
            return default(T);
        }

        public override string PrintSDPData()
        {
            StringBuilder sb = new StringBuilder();

            foreach (var field in this._fields)
            {
                // Each item must implement ISDPPacketDataPrinter; otherwise the cast gives null
                // and the call throws.
                ISDPPacketDataPrinter p = field as ISDPPacketDataPrinter;
                sb.Append(p.PrintSDPData());
            }

            return sb.ToString();
        }

        public List<T> Collection
        {
            get { return _fields; }
        }

        private readonly List<T> _fields;
    }
}
