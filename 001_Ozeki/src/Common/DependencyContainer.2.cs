/*
 * A small service locator: each type is registered with a factory delegate and a singleton flag.
 * Resolve either invokes the factory on every call or invokes it once and reuses the cached
 * result. A type must be registered before it is resolved, or Resolve throws. Resolve and Clear
 * both run under the same lock.
 */
namespace Ozeki.Common
{
	using System;
	using System.Linq;
	using System.Collections.Generic;


	public class DependencyContainer
	{
		/// <summary>
		/// For each type, Item1 is the factory and Item2 says whether its result is cached.
		/// </summary>
		Dictionary<Type, OzTuple<Func<object>, bool>> dependencyCache;
		/// <summary>
		/// Holds only instances of singleton registrations, created on their first Resolve.
		/// </summary>
		Dictionary<Type, object> objectCache;

		object sync;

		public DependencyContainer()
		{
			dependencyCache = new Dictionary<Type, OzTuple<Func<object>, bool>>();
			objectCache = new Dictionary<Type, object>();

			sync = new object();
		}

		/// <summary>
		/// Resolve gets the instance of the dependency.
		/// </summary>
		public T Resolve<T>() where T : class
		{
			return (T)Resolve(typeof(T));
		}

		/// <summary>
		/// Resolve gets the instance of the dependency.
		/// </summary>
		private object Resolve(Type type)
		{
			// The lock also covers the factory call, so two threads resolving an uncached
			// singleton at the same time get the same instance.
			lock (sync)
			{
				if (!dependencyCache.ContainsKey(type))
					throw new Exception("Dependency container does not contain this type: " + type);

				OzTuple<Func<object>, bool> tuple = dependencyCache[type];
				bool isSingleton = tuple.Item2;

				if (isSingleton)
				{
					if (objectCache.ContainsKey(type)) return objectCache[type];

					object instance = tuple.Item1.Invoke();
					objectCache[type] = instance;

					return instance;
				}

				return tuple.Item1.Invoke();
			}
		}


		/// <summary>
		/// Overrides the instancing function for the given type
		/// </summary>
		internal void AddOrUpdateDependency<T>(Func<object> func, bool isSingleton = true) where T : class
		{
			if (dependencyCache.ContainsKey(typeof(T)))
				dependencyCache[typeof(T)] = new OzTuple<Func<object>, bool>(func, isSingleton);
			else
				AddDependency<T>(func, isSingleton);
		}

		/// <summary>
		/// Registers the instancing function for the given type.
		/// </summary>
		public void AddDependency<T>(Func<object> func, bool isSingleton = true) where T : class
		{
			if (dependencyCache.ContainsKey(typeof(T)))
				throw new Exception(typeof(T) + "Dependency already configured");

			dependencyCache.Add(typeof(T), new OzTuple<Func<object>, bool>(func, isSingleton));
		}

		/// <summary>
		/// Resolve all instance by implementing T
		/// </summary>
		public IEnumerable<T> ResolveAll<T>() where T : class
		{
			var instances = new List<object>();

			// Resolves every registered type, even ones unrelated to T. Singletons not yet created
			// are instantiated here, and each transient factory runs once.
			foreach (var type in dependencyCache.Keys)
			{
				object objInstance = Resolve(type);
				// Skips an object already collected when several registrations return the same
				// instance.
				if (!instances.Contains(objInstance))
					instances.Add(objInstance);
			}

			var finalType = typeof(T);

			return instances.Where(item => finalType.IsAssignableFrom(item.GetType())).Cast<T>();
		}

		public IEnumerable<object> GetObjectCache()
		{
			return objectCache.Values;
		}

		public void Clear()
		{
			lock (sync)
			{
				dependencyCache = new Dictionary<Type, OzTuple<Func<object>, bool>>();
				objectCache = new Dictionary<Type, object>();
			}
		}
	}
}
