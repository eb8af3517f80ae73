// Stand-in for the Android API: Android.Content.BroadcastReceiverAttribute (a manifest <receiver>).
using System;

namespace Android.Content
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }

        public string Label { get; set; }
    }
}
