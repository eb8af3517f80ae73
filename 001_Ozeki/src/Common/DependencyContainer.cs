/*
 * Maps a type to a factory delegate plus a singleton flag and creates objects on request.
 * Registrations go into dependencyCache. Resolve looks the type up under a lock: it calls the
 * factory every time for non-singletons, and only once for singletons, whose result is kept in
 * objectCache. ResolveAll resolves every registration and filters by assignability. Clear drops
 * both registrations and cached instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki.Common {
    public class DependencyContainer {
        /// <summary>
        /// Item1 is the factory; Item2 is true when its result should be cached as a singleton.
        /// </summary>
        private Dictionary<Type, OzTuple<Func<object>, bool>> dependencyCache;
        private Dictionary<Type, object> objectCache;
        private object sync;

        public DependencyContainer() {
            dependencyCache = new Dictionary<Type, OzTuple<Func<object>, bool>>();
            objectCache = new Dictionary<Type, object>();
            sync = new object();
        }

        public T Resolve<T>() where T : class {
            return (T)Resolve(typeof(T));
        }
        private object Resolve(Type type) {
            lock (sync) {
                // An unregistered type throws rather than returning null.
                if (!dependencyCache.ContainsKey(type)){
                    throw new Exception("Dependency container does not contain this type: " + type);
                }
                OzTuple<Func<object>, bool> tuple = dependencyCache[type];
                if (tuple.Item2) {
                    if (objectCache.ContainsKey(type)) {
                        return objectCache[type];
                    }
                    // The first resolve of a singleton runs the factory inside the lock, so
                    // concurrent Resolve callers receive the same instance.
                    object result = tuple.Item1();
                    objectCache[type] = result;
                    return result;
                }
                else {
                    return tuple.Item1();
                }
            }
        }

        /// <summary>
        /// Replacing a registration leaves objectCache untouched, so a singleton already resolved
        /// for this type keeps being returned.
        /// </summary>
        internal void AddOrUpdateDependency<T>(Func<object> func, bool isSingleton = true) where T : class {
            if (dependencyCache.ContainsKey(typeof(T))) {
                dependencyCache[typeof(T)] = new OzTuple<Func<object>, bool>(func, isSingleton);
            }
            else {
                AddDependency<T>(func, isSingleton);
            }
        }

        /// <summary>
        /// A second registration for the same type throws; use AddOrUpdateDependency to replace
        /// one.
        /// </summary>
        public void AddDependency<T>(Func<object> func, bool isSingleton = true) where T : class {
            if (dependencyCache.ContainsKey(typeof(T))) {
                throw new Exception(typeof(T) + "Dependency already configured");
            }
            dependencyCache.Add(typeof(T), new OzTuple<Func<object>, bool>(func, isSingleton));
        }

        /// <summary>
        /// Resolves every registered type, which builds all singletons not yet created and calls
        /// each transient factory once. It then keeps distinct objects, compared by Equals, whose
        /// runtime type is assignable to T.
        /// </summary>
        public IEnumerable<T> ResolveAll<T>() where T : class {
            var result = new List<object>();
            foreach (Type key in dependencyCache.Keys.ToList()) {
                object item = Resolve(key);
                if (!result.Contains(item)) {
                    result.Add(item);
                }
            }
            Type basicType = typeof(T);
            return result.Where(item => basicType.IsAssignableFrom(item.GetType())).Cast<T>();
        }

        public IEnumerable<Object> GetObjectCache() {
            return objectCache.Values;
        }

        public void Clear() {
            lock (sync) {
                dependencyCache = new Dictionary<Type, OzTuple<Func<object>, bool>>();
                objectCache = new Dictionary<Type, object>();
            }
        }
    }
}
