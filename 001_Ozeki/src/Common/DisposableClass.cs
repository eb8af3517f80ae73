using System;

namespace Ozeki.Common
{
    /// <summary>
    /// Base of classes that free resources: Dispose and the finalizer both end in Dispose(bool),
    /// which derived classes override.
    /// </summary>
    public abstract class DisposableClass : IDisposable
    {
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~DisposableClass()
        {
            Dispose(false);
        }

        /// <summary>
        /// disposing is true when called from Dispose and false from the finalizer, where only
        /// unmanaged resources may be touched.
        /// </summary>
        protected abstract void Dispose(bool disposing);
    }
}
