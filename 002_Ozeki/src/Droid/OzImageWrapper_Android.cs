/*
 * Adapts the platform-neutral image API to Android bitmaps. TakeOver installs
 * OzImageWrapper_Android as the shared factory, and each factory method wraps a new or decoded
 * Bitmap in an OzImage_Android. That wrapper forwards size, pixel, drawing, rotation and saving
 * calls to its bitmap. FillRectangle, SetPixel and Rotate change the instance in place, while
 * CreateNewWithOverlay and GetThumbnailImage return new images.
 */
using System.IO;
using Android.Graphics;
using Android.Media;
using Stream = System.IO.Stream;

namespace Ozeki.Droid
{
	public class OzImageWrapper_Android : OzImageWrapper
	{
		public static void TakeOver()
		{
			OzImageWrapper.SetInstance(new OzImageWrapper_Android());
		}

		public override OzImage CreateBlankImage(int width, int height)
		{
			Bitmap ret = Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888);

			return new OzImage_Android(ret);
		}

		public override OzImage CreateBlankImage(int width, int height, OzPixelFormat format)
		{
			// The format argument is ignored, so every blank image is ARGB_8888.
			return this.CreateBlankImage(width, height);
		}

		public override OzImage CreateImageFromByteArray(byte[] bytes)
		{
			return new OzImage_Android(BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length));
		}

		public override OzImage CreateImageFromFile(string fullpath)
		{
			return new OzImage_Android(BitmapFactory.DecodeFile(fullpath));
		}

		public override OzImage CreateImageFromStream(Stream stream)
		{
			return new OzImage_Android(BitmapFactory.DecodeStream(stream));
		}
	}


	public class OzImage_Android : OzImage
	{
		public Android.Graphics.Bitmap InnerAndroidBitmap { get; private set; }

		public OzImage_Android(Android.Graphics.Bitmap innerAndroidBitmap)
		{
			this.InnerAndroidBitmap = innerAndroidBitmap;
		}

		public override int Width
		{
			get { return this.InnerAndroidBitmap.Width; }
		}

		public override int Height
		{
			get { return this.InnerAndroidBitmap.Height; }
		}

		public override OzPixelFormat PixelFormat
		{
			get
			{
				return this.InnerAndroidBitmap.GetBitmapInfo().Format.AsOzPixelFormat();
			}
		}

		public override OzImage CreateNewWithOverlay(OzImage overlayImage)
		{
			var overlayImage_android = overlayImage as OzImage_Android;

			// The copy keeps the source config and is mutable, so the canvas can draw on it
			// without touching the original bitmap.
			Bitmap newBitmap = InnerAndroidBitmap.Copy(InnerAndroidBitmap.GetConfig(), true);
			Canvas canvas = new Canvas(newBitmap);

			Paint paint = new Paint();
			// Alpha 127 of 255 draws the overlay at about half opacity.
			paint.Alpha = 127; // This determines how transparent the overlay image should be

			// Using one rectangle for both source and destination draws the overlay unscaled at
			// the top-left corner. For example, a 100×50 overlay on a 200×200 base covers only the
			// top-left 100×50 area.
			Rect dest = new Rect(0, 0, overlayImage.Width, overlayImage.Height);
			canvas.DrawBitmap(overlayImage_android.InnerAndroidBitmap, dest, dest, paint);
			canvas.Save();

			return new OzImage_Android(newBitmap);
		}

		public override void FillRectangle(OzColor color, OzRectangle rect)
		{
			// The canvas wraps this image's own bitmap, so the fill changes it in place.
			Canvas canvas = new Canvas(this.InnerAndroidBitmap);
			var paint = new Paint() { Color = color.AsAndroidColor() };

			Rect rectA = new Rect(rect.Left, rect.Top, rect.Right, rect.Bottom);

			canvas.DrawRect(rectA, paint);
		}

		/// <summary>
		/// Retrieves the pixels as a byte array.
		/// NOTE: Good for writing the pixel bytes but not for reading.
		/// </summary>
		/// <returns></returns>
		public override byte[] GetBytes()
		{
			// ByteCount is row bytes times height, so a 10×10 ARGB_8888 bitmap gives 400 bytes.
			// Wrapping the array makes the copy write straight into the returned bytes.
			byte[] bytes = new byte[this.InnerAndroidBitmap.ByteCount];
			Java.Nio.ByteBuffer buffer = Java.Nio.ByteBuffer.Wrap(bytes);
			this.InnerAndroidBitmap.CopyPixelsToBuffer(buffer);

			return bytes;
		}

		public override OzColor GetPixel(int x, int y)
		{
			return OzColor.FromArgb(this.InnerAndroidBitmap.GetPixel(x, y));
		}

		public override OzImage GetThumbnailImage(int width, int height)
		{
			// ExtractThumbnail center-crops and scales to exactly width×height.
			return new OzImage_Android(ThumbnailUtils.ExtractThumbnail(InnerAndroidBitmap, width, height));
		}

		public override void Rotate(float angle)
		{
			Matrix matrix = new Matrix();
			// Rotation is in degrees. The new bitmap is sized to the rotated bounds, so 90 degrees
			// turns 200×100 into 100×200.
			matrix.PostRotate(angle);
			this.InnerAndroidBitmap = Bitmap.CreateBitmap(this.InnerAndroidBitmap, 0, 0, this.InnerAndroidBitmap.Width, this.InnerAndroidBitmap.Height, matrix, true);
		}

		public override void Save(Stream stream, OzImageFormat format)
		{
			// Quality 100 is the maximum, and PNG ignores it.
			this.InnerAndroidBitmap.Compress(format.AsAndroidImageFormat(), 100, stream);
		}

		public override void Save(string filename, OzImageFormat format)
		{
			using (var stream = new FileStream(filename, FileMode.Create))
			{
				this.InnerAndroidBitmap.Compress(format.AsAndroidImageFormat(), 100, stream);
			}
		}

		public override void Save(string filename)
		{
			// This overload always writes JPEG, whatever the file extension.
			using (var stream = new FileStream(filename, FileMode.Create))
			{
				this.InnerAndroidBitmap.Compress(Bitmap.CompressFormat.Jpeg, 100, stream);
			}
		}

		public override void SetPixel(int x, int y, OzColor color)
		{
			this.InnerAndroidBitmap.SetPixel(x, y, color.AsAndroidColor());
		}

		public override void Dispose()
		{
			if (this.InnerAndroidBitmap != null)
			{
				this.InnerAndroidBitmap.Recycle();
				// Clearing the reference makes later Dispose calls do nothing.
				this.InnerAndroidBitmap = null;
			}
		}
	}
}
