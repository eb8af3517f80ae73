/*
 * Draws a caption, optionally followed by the current date and time, onto a copy of each frame. It
 * returns the copy as PNG with the original format and timestamp. The base class positions the
 * caption from its measured size. A filled background box is drawn only when BackgroundColor is
 * not transparent.
 */
using System;
using System.Linq;
using System.Text;

using Android.Graphics;
using Ozeki.VoIP;

namespace Ozeki.Droid
{
    public class OzTextOverlay_Android : Ozeki.Media.TextOverlayBase
    {
        public Color TextColor;

        public Color BackgroundColor;


        public OzTextOverlay_Android() : base()
        {
            TextColor = Color.Black;
            BackgroundColor = Color.Transparent;
        }
        
        protected override Ozeki.Media.VideoData ProcessWithPosition(Ozeki.Media.VideoData data)
        {
            var backgroundImage = OzAndroidBitmapConverter.ByteArrayToObject(data.Data);

            Bitmap bitmap = Bitmap.CreateBitmap(backgroundImage.Width, backgroundImage.Height, backgroundImage.GetConfig());
            using (Canvas canvas = new Canvas(bitmap))
            {
                canvas.DrawBitmap(backgroundImage, 0, 0, null);
                // Text size scales with frame width by integer division, so a 640 pixel frame
                // gives 21.
                int textSize = bitmap.Width / 30;
                StringBuilder timeStamp = new StringBuilder(Text);
                if (EnableDateTime) { timeStamp.Append(" - ").Append(OzDateTime.Now.ToString()); }
                // With an empty Text and the date enabled, trimming leaves the caption starting
                // with "- ".
                string text = timeStamp.ToString().Trim();

                Paint paint = new Paint();
                paint.SetStyle(Paint.Style.Fill);
                paint.Color = BackgroundColor;
                paint.TextSize = textSize;
                Rect rect = new Rect();
                paint.GetTextBounds(text, 0, text.Length, rect);

                // X and Y are read after SetPosition receives the measured text size.
                SetPosition(new OzSizeF(rect.Width(), rect.Height()));
                
                // The box is 1.8 times the text bounds height, so bounds 16 pixels high give a 28
                // pixel box after truncation.
                Rect boundingBox = new Rect(X, Y, X + rect.Width(), Y + (int)(rect.Height() * 1.8));
                if (BackgroundColor != Color.Transparent)
                {
                    canvas.DrawRect(boundingBox, paint);
                }

                paint.Color = TextColor;
                // The baseline sits one text size below Y, so the glyphs hang down from the box's
                // top edge.
                canvas.DrawText(text, X, Y + textSize, paint);
            }
            byte[] resultData = OzAndroidBitmapConverter.GetBytes(bitmap);

            // Both bitmaps are recycled only after the result has been encoded.
            bitmap.Recycle();
            bitmap = null;
            backgroundImage.Recycle();
            backgroundImage = null;

            return new Ozeki.Media.VideoData(data.Format, resultData, data.Timestamp);
        }
    }
}
