// Stand-in for the Android API: Android.OS.Bundle, a map of named values.
using System.Collections.Generic;

namespace Android.OS
{
    public sealed class Bundle : Java.Lang.Object, IParcelable
    {
        readonly Dictionary<string, object> _values;

        public Bundle()
        {
            _values = new Dictionary<string, object>();
        }

        /// <summary>
        /// A copy, as a bundle sent to another process arrives.
        /// </summary>
        internal Bundle(Bundle other)
        {
            _values = new Dictionary<string, object>(other._values);
        }

        internal Bundle(IDictionary<string, object> values)
        {
            _values = new Dictionary<string, object>(values);
        }

        public int GetInt(string key, int defaultValue)
        {
            return _values.TryGetValue(key, out var value) && value is int i ? i : defaultValue;
        }

        /// <summary>
        /// The value of any type; null when it is not set.
        /// </summary>
        public object Get(string key)
        {
            return _values.TryGetValue(key, out var value) ? value : null;
        }

        public void PutParcelable(string key, IParcelable value)
        {
            _values[key] = value;
        }

        public IParcelable GetParcelable(string key)
        {
            return Get(key) as IParcelable;
        }

        public void PutString(string key, string value)
        {
            _values[key] = value;
        }

        public string GetString(string key)
        {
            return _values.TryGetValue(key, out var value) ? value as string : null;
        }

        public string GetString(string key, string defaultValue)
        {
            return GetString(key) ?? defaultValue;
        }

        public bool GetBoolean(string key)
        {
            return _values.TryGetValue(key, out var value) && value is bool b && b;
        }

        public ICollection<string> KeySet()
        {
            // A copy, unlike Android, whose key set is backed by the bundle, so that removing a
            // key from it removes the entry.
            return new List<string>(_values.Keys);
        }
    }
}
