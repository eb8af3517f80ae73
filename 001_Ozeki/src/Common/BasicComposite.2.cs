/*
 * Keeps items in a List<T> behind the IContainer<T> interface, with add and remove that subclasses
 * can override.
 */
namespace Ozeki.Common
{
	using System;
	using System.Collections.Generic;

	class BasicComposite<T> : IContainer<T>
	{
		private readonly List<T> collection;

		public List<T> Collection
		{
			get { return collection; }
		}

		public BasicComposite()
		{
			collection = new List<T>();
		}

		public virtual void AddItem(T component)
		{
			collection.Add(component);
		}

		public virtual void RemoveItem(T component)
		{
			collection.Remove(component);
		}

		public T Find(T component)
		{
			// Matches by Equals and returns default(T), which is null for reference types, when no
			// item matches.
			return collection.Find(c => c.Equals(component));
		}

		public List<T> FindAll(Predicate<T> match)
		{
			return collection.FindAll(match);
		}
	}
}
