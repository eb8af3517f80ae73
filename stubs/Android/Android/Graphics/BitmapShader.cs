// Stand-in for the Android API: Android.Graphics.BitmapShader (made by the code, never drawn with).
namespace Android.Graphics
{
    public class BitmapShader : Shader
    {
        public BitmapShader(Bitmap bitmap, TileMode tileX, TileMode tileY)
        {
        }
    }
}
