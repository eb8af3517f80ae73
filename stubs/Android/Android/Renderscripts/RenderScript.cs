// Stand-in for the Android API: Android.Renderscripts.RenderScript, the context of the scripts (here they
// run in managed code).
using Android.Content;

namespace Android.Renderscripts
{
    public class RenderScript : Java.Lang.Object
    {
        RenderScript()
        {
        }

        public static RenderScript Create(Context ctx)
        {
            return new RenderScript();
        }

        public void Destroy()
        {
        }
    }
}
