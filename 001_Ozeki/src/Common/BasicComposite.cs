/*
 * Wraps a List<T> with virtual add and remove hooks plus equality-based lookups. Collection
 * returns the list itself, so changes made through it bypass AddItem and RemoveItem. Find returns
 * the first element whose Equals matches the argument, or default(T) if none does.
 */
using System;
using System.Collections.Generic;

namespace Ozeki.Common {
    internal class BasicComposite<T> : IContainer<T> {
        private readonly List<T> collection;
        public List<T> Collection {
            get { return collection; }
        }

        public BasicComposite() {
            collection = new List<T>();
        }

        public virtual void AddItem(T component) {
            collection.Add(component);
        }
        public virtual void RemoveItem(T component) {
            collection.Remove(component);
        }

        public T Find(T component) {
            return collection.Find(c => {
                return c.Equals(component);
            });
        }
        public List<T> FindAll(Predicate<T> match) {
            return collection.FindAll(match);
        }
    }
}
