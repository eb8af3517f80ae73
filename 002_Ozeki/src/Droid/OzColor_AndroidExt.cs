/*
 * Converts an OzColor to an Android Color by passing its R, G, B and A components straight to the
 * Android constructor.
 */
using Android.Graphics;

namespace Ozeki.Droid
{
    public static class OzColor_AndroidExt
    {
        public static Color AsAndroidColor(this OzColor color)
        {
            return new Color(color.R, color.G, color.B, color.A); 
        }
    }
}
