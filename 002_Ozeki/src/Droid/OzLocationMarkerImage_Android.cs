using System;
using System.IO;
using Android.Graphics;

namespace Ozeki.Droid
{
	/// <summary>
	/// Needs to be taken over instead of the default OzLocationMarkerImage class.
	/// The only reason it needs taking over is the need for OzBitmap, which is an encapsulated Android Bitmap class object.
	/// </summary>
	public class OzLocationMarkerImage_Android : OzLocationMarkerImage
	{
		/// <summary>
		/// Takes over the OzLocationMarkerImage class functionality with its own subclass.
		/// </summary>
		public static void TakeOver()
		{
			OzLocationMarkerImage.SetInstance(new OzLocationMarkerImage_Android());
		}

		public override string GetIconBase64(string fullpath, string overlayText)
		{
			if (string.IsNullOrEmpty(fullpath) || !File.Exists(fullpath))
				return string.Empty;

			try
			{
				var sourceOzImage = OzImageWrapper.Instance.CreateImageFromFile(fullpath) as OzImage_Android;
				if (sourceOzImage == null)
					return string.Empty;

				var sourceBitmap = sourceOzImage.InnerAndroidBitmap;

				int bitmapWidthHeight = sourceBitmap.Width;
				if (sourceBitmap.Height > bitmapWidthHeight)
					bitmapWidthHeight = sourceBitmap.Height;

				Bitmap targetBitmap = Bitmap.CreateBitmap(bitmapWidthHeight, bitmapWidthHeight, Bitmap.Config.Argb8888);

				Rect source = new Rect(0, 0, sourceBitmap.Width, sourceBitmap.Height);

				int marginX;
				int marginY;
				int width;
				int height;
				int size;
				int textHeight;

				CalculateImagePosition(bitmapWidthHeight, sourceBitmap.Width, sourceBitmap.Height, overlayText, out marginX, out marginY, out width, out height, out size, out textHeight);

				int marginToDrawSourceX = marginX + size / 2;
				int marginToDrawSourceY = marginY + size;

				int destWidth = marginToDrawSourceX + width;
				int destHeight = marginToDrawSourceY + height;
				Rect dest = new Rect(marginToDrawSourceX, marginToDrawSourceY, destWidth, destHeight);

				using (var targetCanvas = new Canvas(targetBitmap))
				{
					var paint = new Paint();
					paint.SetStyle(Paint.Style.Fill);
					paint.Color = Color.Transparent;
					targetCanvas.DrawRect(dest, paint);
					targetCanvas.DrawBitmap(sourceBitmap, source, dest, null);

					DrawText(targetCanvas, paint, overlayText, textHeight, bitmapWidthHeight);
				}

				byte[] bytes = null;
				using (var stream = new MemoryStream())
				{
					targetBitmap.Compress(Bitmap.CompressFormat.Png, 100, stream);
					bytes = stream.ToArray();
				}

				if (bytes == null)
					return string.Empty;

				return Convert.ToBase64String(bytes);
			}
			catch { }

			return string.Empty;
		}

		void DrawText(Canvas canvas, Paint paint, string overlayText, int textHeight, int targetWidthHeight)
		{
			string text = overlayText.Trim();
			if (string.IsNullOrEmpty(text) || textHeight <= 0)
				return;

			int origTextHeight = textHeight;

			// The overlay text must not be longer than max 8 characters
			if (text.Length > 8)
				text = text.Substring(0, 8);

			// Big icons need a little extra space for the text overlay's margins
			textHeight = (int)Math.Round(textHeight * 0.92);

			paint.TextSize = textHeight;
			float textWidth = paint.MeasureText(text);

			// Draw a black background rectangle
			paint.Color = Color.Black;

			int x = (int)(targetWidthHeight / 2 - textWidth / 2f);
			if (x < 0)
				x = 0;
			Rect rect = new Rect(x, 0, (int)Math.Round(x + textWidth * 1.1), origTextHeight);
			canvas.DrawRect(rect, paint); // Draw black background

			// Draw white text
			paint.Color = Color.White;
			canvas.DrawText(text, (int)(x * 1.1), (int)(textHeight * 0.9), paint);
		}
	}
}
