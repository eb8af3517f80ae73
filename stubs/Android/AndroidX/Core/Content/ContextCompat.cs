// Stand-in for the Android API: AndroidX.Core.Content.ContextCompat.
using Android.Content;
using Android.Content.PM;

namespace AndroidX.Core.Content
{
    public class ContextCompat : Java.Lang.Object
    {
        ContextCompat()
        {
        }

        public static Permission CheckSelfPermission(Context context, string permission)
        {
            return context.CheckSelfPermission(permission);
        }
    }
}
