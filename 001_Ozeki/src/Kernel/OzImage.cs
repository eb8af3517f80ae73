/*
 * Describes an image independently of the platform. Each platform's subclass supplies size, pixel
 * access, drawing, rotation, thumbnails and saving, and OzImageWrapper's create methods produce
 * the instances. It is disposable, so the platform image can be released.
 */
using System;
using System.IO;

namespace Ozeki
{
    /// <summary>
    /// An image of the platform's kind, made by the image wrapper.
    /// </summary>
    public abstract class OzImage : IDisposable
    {
        public abstract int Width { get; }
        public abstract int Height { get; }
        public abstract OzPixelFormat PixelFormat { get; }
        public abstract OzImage CreateNewWithOverlay(OzImage overlayImage);
        public abstract void FillRectangle(OzColor color, OzRectangle rect);
        public abstract byte[] GetBytes();
        public abstract OzColor GetPixel(int x, int y);
        public abstract OzImage GetThumbnailImage(int width, int height);
        /// <summary>
        /// Rotate returns nothing, so its effect shows on this image itself.
        /// </summary>
        public abstract void Rotate(float angle);
        public abstract void Save(Stream stream, OzImageFormat format);
        public abstract void Save(string filename, OzImageFormat format);
        /// <summary>
        /// This overload leaves the file format to the subclass.
        /// </summary>
        public abstract void Save(string filename);
        public abstract void SetPixel(int x, int y, OzColor color);
        public abstract void Dispose();
    }
}
