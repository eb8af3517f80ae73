/*
 * Translates between Android graphics enums and the Ozeki pixel and image format enums, with a
 * fallback for any value that has no mapping.
 */
using Android.Graphics;

namespace Ozeki.Droid
{
	public static class OzAndroidPixelFormatExt
	{
		public static OzPixelFormat AsOzPixelFormat(this Format format)
		{
			switch (format)
			{
				case Format.Rgba8888:
					return OzPixelFormat.Format32bppArgb;

				case Format.Rgb565:
					return OzPixelFormat.Format16bppRgb565;

				case Format.Rgb888:
					return OzPixelFormat.Format24bppRgb;

				case Format.Rgba5551:
					return OzPixelFormat.Format16bppArgb1555;

				// Every Android format not listed above maps to Undefined instead of throwing.
				default:
					return OzPixelFormat.Undefined;
			}
		}

		public static Bitmap.CompressFormat AsAndroidImageFormat(this OzImageFormat format)
		{
			if (format == OzImageFormat.Png)
				return Bitmap.CompressFormat.Png;

			// The default format is jpg
			return Bitmap.CompressFormat.Jpeg;
		}
	}
}
