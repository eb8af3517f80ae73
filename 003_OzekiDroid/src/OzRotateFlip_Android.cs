/*
 * Applies the configured rotate or flip setting to a frame. The bytes are decoded, transformed
 * with one matrix, and fitted back to the format's size by the cropper. The result is encoded as
 * PNG and keeps the original format and timestamp. GetRotateAndFlip maps each rotate-flip type to
 * a clockwise angle plus flip flags.
 */
using System.Text;

using Android.Graphics;

namespace Ozeki.Droid
{
    public class OzRotateFlip_Android : Media.RotateFlipBase
    {
        public OzRotateFlip_Android()
        {
        }

        protected override Media.VideoData ProcessWithPosition(Media.VideoData data)
        {
            Bitmap image = OzAndroidBitmapConverter.ByteArrayToObject(data.Data);

            int deg;
            bool hFlip, vFlip;
            GetRotateAndFlip(Rotate, out deg, out hFlip, out vFlip);
            float centerX = image.Width / 2f;
            float centerY = image.Height / 2f;

            Matrix matrix = new Matrix();
            // Post calls append to the matrix, so the rotation is applied before either flip, and
            // the flips mirror about the image centre.
            if (deg != 0)
            {
                matrix.PostRotate(deg);
            }
            if (hFlip)
            {
                matrix.PostScale(-1, 1, centerX, centerY);
            }
            if (vFlip)
            {
                matrix.PostScale(1, -1, centerX, centerY);
            }

            Bitmap rotatedImage = Bitmap.CreateBitmap(image, 0, 0, image.Width, image.Height, matrix, true);
            image.Recycle();
            image = null;
            // A 90 or 270 degree turn swaps the sides. For example, RotateCCW90_FlipHorizontal on
            // 640x480 yields 480x640, which the cropper fits back to 640x480.
            OzAndroidBitmapCropper resizer = new OzAndroidBitmapCropper(data.Format.Width, data.Format.Height);

            Bitmap resizedImage = resizer.FitImage(rotatedImage, null);
            // Both intermediate bitmaps are recycled only after the result has been encoded.
            byte[] resultData = OzAndroidBitmapConverter.GetBytes(resizedImage);
            Media.VideoData result = new Media.VideoData(data.Format, resultData, data.Timestamp);
            
            // release memory
            rotatedImage.Recycle();
            rotatedImage = null;
            resizedImage.Recycle();
            resizedImage = null;

            return result;
        }

        public void GetRotateAndFlip(OzRotateFlipType type, out int rotate, out bool flipHorizontally, out bool flipVertically)
        {
            // Any type not listed keeps these defaults: 0 degrees and no flips.
            rotate = 0;
            flipHorizontally = false;
            flipVertically = false;
            switch (type)
            {
                case OzRotateFlipType.RotateCW90:
                    rotate = 90;
                    break;
                // Flipping both ways gives the same result as a 180 degree turn.
                case OzRotateFlipType.FlipBoth:
                    flipHorizontally = true;
                    flipVertically = true;
                    break;
                case OzRotateFlipType.RotateCCW90:
                    // A counter-clockwise quarter turn is expressed as 270 degrees clockwise.
                    rotate = 270;
                    break;
                case OzRotateFlipType.FlipHorizontal:
                    flipHorizontally = true;
                    break;
                case OzRotateFlipType.RotateCW90_FlipHorizontal:
                    rotate = 90;
                    flipHorizontally = true;
                    break;
                case OzRotateFlipType.RotateCW180_FlipHorizontal:
                    rotate = 180;
                    flipHorizontally = true;
                    break;
                case OzRotateFlipType.RotateCCW90_FlipHorizontal:
                    rotate = 270;
                    flipHorizontally = true;
                    break;
                default:
                    break;
            }
        }
    }
}
