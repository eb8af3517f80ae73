/*
 * Android image helpers: one converts a three-plane YUV_420_888 camera image to an ARGB bitmap
 * through the RenderScript YUV-to-RGB intrinsic, and the other rotates a bitmap and recycles the
 * source. The conversion packs all plane bytes into one flat array and feeds it to the intrinsic
 * as a one-dimensional input.
 */
using System;
using System.Collections.Generic;

using Android.Media;
using Android.Renderscripts;
using Android.Graphics;

namespace Ozeki.Droid
{
    public class OzAndroidImageUtil
    {
        public static Bitmap YUV_420_888_toRGB(Android.Media.Image image, RenderScript rs)
        {
            if (image == null || rs == null)
            {
                return null;
            }

            int width = image.Width;
            int height = image.Height;

            Android.Media.Image.Plane[] planes = image.GetPlanes();

            // Index 0 is the luma plane and indexes 1 and 2 are the chroma planes of the
            // YUV_420_888 format.
            Android.Media.Image.Plane yPlane = planes[0];
            Android.Media.Image.Plane uPlane = planes[1];
            Android.Media.Image.Plane vPlane = planes[2];

            // Remaining() counts bytes from each buffer's current position, and the Get calls
            // below advance it, so each plane is read once.
            var yBuffLength = yPlane.Buffer.Remaining();
            var uBuffLength = uPlane.Buffer.Remaining();
            var vBuffLength = vPlane.Buffer.Remaining();

            byte[] data = new byte[yBuffLength + uBuffLength + vBuffLength];

            yPlane.Buffer.Get(data, 0, yBuffLength);
            // V is written before U, so the packed layout is Y, then V, then U.
            vPlane.Buffer.Get(data, yBuffLength, vBuffLength);
            uPlane.Buffer.Get(data, yBuffLength + vBuffLength, uBuffLength);

            ScriptIntrinsicYuvToRGB s = ScriptIntrinsicYuvToRGB.Create(rs, Element.U8_4(rs));

            // The input allocation holds one byte per element and is sized to the total packed
            // length.
            Android.Renderscripts.Type.Builder yuvType = new Android.Renderscripts.Type.Builder(rs, Element.U8(rs)).SetX(data.Length);
            Allocation imgsIn = Allocation.CreateTyped(rs, yuvType.Create(), AllocationUsage.Script);

            // The output is a width-by-height RGBA allocation whose size matches the bitmap it is
            // copied into.
            Android.Renderscripts.Type.Builder rgbaType = new Android.Renderscripts.Type.Builder(rs, Element.RGBA_8888(rs)).SetX(width).SetY(height);
            Allocation imgsOut = Allocation.CreateTyped(rs, rgbaType.Create(), AllocationUsage.Script);

            Bitmap output = Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888);

            imgsIn.CopyFromUnchecked(data);

            s.SetInput(imgsIn);
            s.ForEach(imgsOut);

            imgsOut.CopyTo(output);

            return output;
        }

        public static Bitmap FixBitmapRotation(Bitmap bitmap, int rotation)
        {
            // A zero rotation returns the same instance without recycling it; for any other angle
            // the caller's bitmap is recycled and must not be used afterwards.
            if (rotation == 0)
                return bitmap;

            var matrix = new Matrix();
            matrix.PostRotate(rotation);

            // Filtering is on; for 90 or 270 degrees the result has width and height swapped, so a
            // 640x480 source becomes 480x640.
            Bitmap rotatedBitmap = Bitmap.CreateBitmap(bitmap, 0, 0,
                                bitmap.Width, bitmap.Height, matrix, true);

            bitmap.Recycle();
            bitmap = null;

            return rotatedBitmap;
        }
    }
}
