using System;

namespace Ozeki
{
    /// <summary>
    /// Makes the square marker icon of a location on a map: the image scaled into the square under
    /// a band for its label. A platform installs its own with SetInstance.
    /// </summary>
    public abstract class OzLocationMarkerImage
    {
        public static OzLocationMarkerImage Instance { get; private set; }

        public static void SetInstance(OzLocationMarkerImage instance)
        {
            Instance = instance;
        }

        /// <summary>
        /// The marker as base64 PNG, or empty when the image cannot be read.
        /// </summary>
        public abstract string GetIconBase64(string fullpath, string overlayText);

        /// <summary>
        /// Places a source image into a square of the given size. With a label, a band of a fifth
        /// of the square is kept for it (textHeight, size); the image is scaled to fit what is
        /// left and centred there.
        /// </summary>
        protected void CalculateImagePosition(int targetWidthHeight, int sourceWidth, int sourceHeight, string overlayText,
            out int marginX, out int marginY, out int width, out int height, out int size, out int textHeight)
        {
            textHeight = string.IsNullOrWhiteSpace(overlayText) ? 0 : targetWidthHeight / 5;
            size = textHeight;
            int available = targetWidthHeight - size;
            double scale = Math.Min((double)available / sourceWidth, (double)available / sourceHeight);
            width = (int)(sourceWidth * scale);
            height = (int)(sourceHeight * scale);
            marginX = (available - width) / 2;
            marginY = (available - height) / 2;
        }
    }
}
