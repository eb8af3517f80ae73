/*
 * Renders a 150x150 PNG avatar: a circle filled with the given color, with the character
 * uppercased and drawn in white at the centre. The image is returned as a base64 data URI that can
 * be embedded directly.
 */
using Android.Graphics;
using System;
using System.IO;
using System.Linq;

namespace Ozeki
{
    namespace Droid
    {
        public static class OzChatIconCreatorAndroid
        {
            public static string CreateDefaultIcon(char character, OzColor color)
            {
                Bitmap bitmap = Bitmap.CreateBitmap(150, 150, Bitmap.Config.Argb8888);
                BitmapShader shader = new BitmapShader(bitmap, Shader.TileMode.Clamp, Shader.TileMode.Clamp);
                Canvas canvas = new Canvas(bitmap);
                Paint paint = new Paint();
                Paint circlepaint = new Paint();

                paint.Color = Color.White;
                paint.TextSize = 100f;
                paint.AntiAlias = true;
                paint.TextAlign = Paint.Align.Center;

                var rect = new Rect();
                paint.GetTextBounds(character.ToString(), 0, 1, rect);

                circlepaint.Color = color.AsAndroidColor();
                circlepaint.AntiAlias = true;
                // The circle's centre and radius are both half of the 150-pixel bitmap, so the
                // circle fills the square exactly.
                canvas.DrawCircle(150 / 2, 150 / 2, 150 / 2, circlepaint);

                // Text is centred horizontally at x=75; y=108 is the text baseline for the
                // 100-pixel text size.
                canvas.DrawText(character.ToString().ToUpper(), 150 / 2, 108f, paint);

                MemoryStream stream = new MemoryStream();
                // PNG is lossless, so Android ignores the quality value of 100.
                bitmap.Compress(Bitmap.CompressFormat.Png, 100, stream);
                string base64 = Convert.ToBase64String(stream.ToArray());
                return "data:image/png;base64," + base64;
            }
        }
    }
}
