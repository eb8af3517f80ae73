// Stand-in for the Android API: Android.Graphics.Shader.
namespace Android.Graphics
{
    public class Shader : Java.Lang.Object
    {
        internal Shader()
        {
        }

        public enum TileMode
        {
            Clamp = 0,
        }
    }
}
