using System.IO;

namespace Ozeki
{
    /// <summary>
    /// Writes certificate data to files.
    /// </summary>
    public static class OzCertIO
    {
        public static void SaveCertToFile(byte[] data, string path)
        {
            File.WriteAllBytes(path, data);
        }
    }
}
