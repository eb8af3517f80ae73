// Stand-in for the Android API: Android.Content.Intent (component class, action, extras, flags).
using System;
using System.Collections.Generic;

namespace Android.Content
{
    public class Intent : Java.Lang.Object
    {
        public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
        public const string ActionBatteryChanged = "android.intent.action.BATTERY_CHANGED";

        readonly Dictionary<string, object> _extras = new Dictionary<string, object>();

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(Context packageContext, Type type)
        {
            // The context is ignored in this stub, while Android takes the component's package
            // from it.
            Component = type;
        }

        public Intent(Context packageContext, Java.Lang.Class cls) : this(packageContext, cls.Type)
        {
        }

        public string Action { get; }

        /// <summary>
        /// The .NET type of the activity, service or receiver the intent names; null for an
        /// action-only intent.
        /// </summary>
        internal Type Component { get; }

        public ActivityFlags Flags { get; private set; }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent PutExtra(string name, string value) { _extras[name] = value; return this; }

        public Intent PutExtra(string name, int value) { _extras[name] = value; return this; }

        public Intent PutExtra(string name, bool value) { _extras[name] = value; return this; }

        public Intent PutExtra(string name, byte[] value) { _extras[name] = value; return this; }

        public Intent PutExtra(string name, Android.OS.IParcelable value) { _extras[name] = value; return this; }

        public Android.OS.IParcelable GetParcelableExtra(string name)
        {
            return _extras.TryGetValue(name, out var value) ? value as Android.OS.IParcelable : null;
        }

        /// <summary>
        /// A copy of the extras; null when there is none.
        /// </summary>
        public Android.OS.Bundle Extras => _extras.Count == 0 ? null : new Android.OS.Bundle(_extras);

        public string GetStringExtra(string name)
        {
            return _extras.TryGetValue(name, out var value) ? value as string : null;
        }

        public int GetIntExtra(string name, int defaultValue)
        {
            return _extras.TryGetValue(name, out var value) && value is int i ? i : defaultValue;
        }

        public bool GetBooleanExtra(string name, bool defaultValue)
        {
            return _extras.TryGetValue(name, out var value) && value is bool b ? b : defaultValue;
        }

        public byte[] GetByteArrayExtra(string name)
        {
            return _extras.TryGetValue(name, out var value) ? value as byte[] : null;
        }
    }
}
