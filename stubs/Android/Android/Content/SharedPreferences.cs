// Stand-in for the Android API: the preferences behind Context.GetSharedPreferences, kept as
// <data folder>/shared_prefs/<name>.xml in Android's own layout.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Runtime;

namespace Android.Content
{
    /// <summary>
    /// Only boolean and string entries are loaded, so int, long, float and string-set entries in an
    /// Android file are skipped, and the next commit writes the file without them.
    /// </summary>
    internal sealed class SharedPreferences : ISharedPreferences
    {
        static readonly Dictionary<string, SharedPreferences> _byFile = new Dictionary<string, SharedPreferences>();

        readonly string _file;
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        SharedPreferences(string file)
        {
            _file = file;
            if (!File.Exists(file))
                return;

            foreach (var element in XDocument.Load(file).Root.Elements())
            {
                var key = (string)element.Attribute("name");
                if (element.Name == "boolean")
                    _values[key] = (bool)element.Attribute("value");
                else if (element.Name == "string")
                    _values[key] = element.Value;
            }
        }

        /// <summary>
        /// One shared instance per file, so every context sees the same values.
        /// </summary>
        public static SharedPreferences Get(string name)
        {
            var file = Path.Combine(DeviceHost.DataDir, "shared_prefs", name + ".xml");
            lock (_byFile)
            {
                if (!_byFile.TryGetValue(file, out var prefs))
                    _byFile[file] = prefs = new SharedPreferences(file);
                return prefs;
            }
        }

        public string GetString(string key, string defValue)
        {
            lock (_values)
                return _values.TryGetValue(key, out var value) ? (string)value : defValue;
        }

        public bool GetBoolean(string key, bool defValue)
        {
            lock (_values)
                return _values.TryGetValue(key, out var value) ? (bool)value : defValue;
        }

        public ISharedPreferencesEditor Edit()
        {
            return new Editor(this);
        }

        void commit(Dictionary<string, object> changes)
        {
            lock (_values)
            {
                foreach (var change in changes)
                    _values[change.Key] = change.Value;

                var map = new XElement("map", _values.Select(v => v.Value is bool b
                    ? new XElement("boolean", new XAttribute("name", v.Key), new XAttribute("value", b ? "true" : "false"))
                    : new XElement("string", new XAttribute("name", v.Key), (string)v.Value)));
                Directory.CreateDirectory(Path.GetDirectoryName(_file));
                new XDocument(new XDeclaration("1.0", "utf-8", "yes"), map).Save(_file);
            }
        }

        sealed class Editor : ISharedPreferencesEditor
        {
            readonly SharedPreferences _prefs;
            readonly Dictionary<string, object> _changes = new Dictionary<string, object>();

            public Editor(SharedPreferences prefs)
            {
                _prefs = prefs;
            }

            public ISharedPreferencesEditor PutString(string key, string value)
            {
                // A null value stays under the key, and GetString then returns null rather than
                // the default, whereas Android treats a null string as removing the key.
                _changes[key] = value;
                return this;
            }

            public ISharedPreferencesEditor PutBoolean(string key, bool value)
            {
                _changes[key] = value;
                return this;
            }

            public void Apply()
            {
                // This writes the file at once on the calling thread, whereas Android's apply
                // updates memory and writes to disk in the background.
                _prefs.commit(_changes);
            }
        }
    }
}
