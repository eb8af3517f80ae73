// Stand-in for the Android API: Android.App.ServiceAttribute (a manifest <service>).
using System;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class ServiceAttribute : Attribute
    {
        /// <summary>
        /// The process the service runs in; ":name" is a process of the app's own.
        /// </summary>
        public string Process { get; set; }

        public bool Exported { get; set; }

        public bool DirectBootAware { get; set; }
    }
}
