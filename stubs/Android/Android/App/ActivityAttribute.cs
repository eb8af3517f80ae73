// Stand-in for the Android API: Android.App.ActivityAttribute (a manifest <activity>).
using System;
using Android.Content.PM;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }

        public string Theme { get; set; }

        public LaunchMode LaunchMode { get; set; }

        /// <summary>
        /// The activity the launcher starts; the Device starts it.
        /// </summary>
        public bool MainLauncher { get; set; }

        public string Icon { get; set; }

        public ScreenOrientation ScreenOrientation { get; set; }

        public bool ResizeableActivity { get; set; }
    }
}
