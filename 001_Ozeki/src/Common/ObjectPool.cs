using System;

namespace Ozeki.Common
{ 
    /// <summary>
    /// An unordered pool of objects.
    /// </summary>
    /// <typeparam name="T">Type of the objects in the pool.</typeparam>
    public class ObjectPool<T> where T : class, new()
    {
        /// <summary>
        /// Null means objects are built with new T().
        /// </summary>
        private readonly Func<T> _objectFactory;

        /// <summary>
        /// Generic constructor for object pool.
        /// 
        /// You can specify how the pool should create new objects. By default
        /// it uses T's parameterless constructor.
        /// </summary>
        /// <param name="objectFactory">The method which should be used to create new objects.</param>
        public ObjectPool(Func<T> objectFactory = null)
        {
            _objectFactory = objectFactory;
        }

        /// <summary>
        /// Maximum possible size of the pool.
        /// </summary>
        public int MaxPoolSize { get; set; }

        /// <summary>
        /// Acquires a new object, created by the factory method if one was given.
        /// </summary>
        /// <returns>Returns the new reusable object.</returns>
        public T AcquireReusable()
        {
            // Every call creates a new object; this class keeps none for reuse.
            if (_objectFactory != null)
            {
                return _objectFactory();
            }
            else
            {
                return new T();
            }
        }

        /// <summary>
        /// Releases the object back to the pool. The caller passes it back 
        /// when done using it. Disposable objects are disposed.
        /// </summary>
        /// <param name="reusable">Object to release back to the pool.</param>
        /// <returns>Always true.</returns>
        public bool ReleaseReusable(T reusable)
        {            
            // Exceptions from Dispose are swallowed, so releasing never throws from disposal and
            // the result is always true.
            try
            {
                var disposable = reusable as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
            catch (Exception)
            {
                //do not do anything with this exception
            }
            return true;
        }        
    }
}
