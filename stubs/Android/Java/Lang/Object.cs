// Stand-in for the Android API: Java.Lang.Object, the base of the bound Java classes.
using System;

namespace Java.Lang
{
    /// <summary>
    /// Base of every stand-in Java/Android class; Dispose releases nothing unless a class overrides it.
    /// </summary>
    public class Object : IDisposable
    {
        public virtual void Dispose()
        {
        }
    }
}
