// Stand-in for the Android API: Java.Lang.Runtime, heap figures taken from the .NET garbage collector.
using System;

namespace Java.Lang
{
    public class Runtime : Object
    {
        static readonly Runtime _runtime = new Runtime();

        public static Runtime GetRuntime()
        {
            return _runtime;
        }

        /// <summary>
        /// Bytes the managed heap holds now.
        /// </summary>
        public long TotalMemory()
        {
            return GC.GetGCMemoryInfo().HeapSizeBytes;
        }

        public long FreeMemory()
        {
            return System.Math.Max(0, TotalMemory() - GC.GetTotalMemory(false));
        }

        public long MaxMemory()
        {
            return GC.GetGCMemoryInfo().TotalAvailableMemoryBytes;
        }
    }
}
