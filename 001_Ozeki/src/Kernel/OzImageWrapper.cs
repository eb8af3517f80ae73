using System.IO;

namespace Ozeki
{
    /// <summary>
    /// Makes images of the platform's kind. A platform installs its own with SetInstance.
    /// </summary>
    public abstract class OzImageWrapper
    {
        public static OzImageWrapper Instance { get; private set; }

        public static void SetInstance(OzImageWrapper instance)
        {
            Instance = instance;
        }

        public abstract OzImage CreateBlankImage(int width, int height);
        public abstract OzImage CreateBlankImage(int width, int height, OzPixelFormat format);
        public abstract OzImage CreateImageFromByteArray(byte[] bytes);
        public abstract OzImage CreateImageFromFile(string fullpath);
        public abstract OzImage CreateImageFromStream(Stream stream);
    }
}
