// Stand-in for the Android API: Android.Content.ComponentName.
namespace Android.Content
{
    public sealed class ComponentName : Java.Lang.Object
    {
        internal ComponentName(string pkg, string cls)
        {
            PackageName = pkg;
            ClassName = cls;
        }

        /// <summary>
        /// Unlike Android, these getters are not public here.
        /// </summary>
        internal string PackageName { get; }

        internal string ClassName { get; }
    }
}
