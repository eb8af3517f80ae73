using System;
using System.IO;

namespace Ozeki
{
    /// <summary>
    /// The program's folders and file helpers. A platform points the three path hooks at its own
    /// folders; without them the user's local application data folder is used.
    /// </summary>
    public static class OzFileManager
    {
        public static readonly OzLogSource LogSourceFileManager = OzLogSource.Create("FileManager");

        public static Func<string> GetPlatformDependentDataDir;
        public static Func<string> GetPlatformDependentMyDocumentsDir;
        public static Func<string> GetPlatformDependentInstallDir;

        public static string DataDir
        {
            get
            {
                return GetPlatformDependentDataDir?.Invoke()
                    ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Ozeki", "Data");
            }
        }

        public static bool CreateDirIfNe(string path)
        {
            return CreateDirIfNe(path, out _);
        }

        /// <summary>
        /// Creates the folder unless it exists; false, with the reason, when it cannot be made.
        /// </summary>
        public static bool CreateDirIfNe(string path, out string err)
        {
            err = null;
            try
            {
                Directory.CreateDirectory(path);
                return true;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                OzLogger.Log(LogSourceFileManager, LogLevel.Error, "Cannot create directory " + path + ": " + ex.Message);
                return false;
            }
        }

        public static bool FileExists(string path)
        {
            return File.Exists(path);
        }

        public static bool DeleteFile(string path)
        {
            try
            {
                File.Delete(path);
                return true;
            }
            catch (Exception ex)
            {
                OzLogger.Log(LogSourceFileManager, LogLevel.Error, "Cannot delete " + path + ": " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// The first path in the folder for the file name that no file has yet: "name.ext", then
        /// "name (1).ext", "name (2).ext" ...
        /// </summary>
        public static string UniqueFileNameFirstPossible(string dir, string fileName)
        {
            var path = Path.Combine(dir, fileName);
            var name = Path.GetFileNameWithoutExtension(fileName);
            var extension = Path.GetExtension(fileName);
            for (int i = 1; File.Exists(path); i++)
                path = Path.Combine(dir, $"{name} ({i}){extension}");
            return path;
        }
    }
}
