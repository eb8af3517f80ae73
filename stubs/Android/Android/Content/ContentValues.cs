// Stand-in for the Android API: Android.Content.ContentValues, the column values of a row to insert.
using System.Collections.Generic;

namespace Android.Content
{
    public sealed class ContentValues : Java.Lang.Object
    {
        internal Dictionary<string, object> Values { get; } = new Dictionary<string, object>();

        public void Put(string key, string value) { Values[key] = value; }

        public void Put(string key, int value) { Values[key] = (long)value; }

        public void Put(string key, long value) { Values[key] = value; }

        public void Put(string key, byte[] value) { Values[key] = value; }
    }
}
