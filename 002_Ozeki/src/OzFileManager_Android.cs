/*
 * Hooks Android path resolvers into OzFileManager's platform delegates, so TakeOver has to run
 * before those paths are first asked for. Each resolver queries Android.OS.Environment again on
 * every call and logs the result at Detail level.
 */
namespace Ozeki
{
	using System;
	using System.IO;

	/// <summary>
	/// Specific implementation of <see cref="OzFileManager"/>.
	/// </summary>
	public static class OzFileManager_Android
	{
		public static void TakeOver()
		{
            OzFileManager.GetPlatformDependentDataDir = GetAndroidDataDirectoryPath;
            OzFileManager.GetPlatformDependentMyDocumentsDir = GetAndroiMyDocumentsDirectoryPath;
            OzFileManager.GetPlatformDependentInstallDir = GetAndroidInstallDirectoryPath;
        }

        static string GetAndroidDataDirectoryPath()
        {
            // Builds <external storage root>/Ozeki/Data. For a root of /storage/emulated/0, this
            // gives /storage/emulated/0/Ozeki/Data.
            string appDataDir = Path.Combine(Path.Combine(GetAndroidInstallDirectoryPath(), "Ozeki"), "Data");
            OzLogger.Log(OzFileManager.LogSourceFileManager, LogLevel.Detail, "Data directory: " + appDataDir);

            return appDataDir;
        }

        static string GetAndroiMyDocumentsDirectoryPath()
        {
            // Resolves to the shared public Documents folder on external storage, not to an
            // app-private folder.
            string documentsDir = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDocuments).AbsolutePath;
            OzLogger.Log(OzFileManager.LogSourceFileManager, LogLevel.Detail, "Documents directory: " + documentsDir);

            return documentsDir;
        }

        static string GetAndroidInstallDirectoryPath()
        {
            // The install directory is the external storage root itself, which the data directory
            // above builds on.
            string appInstallDir = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
            OzLogger.Log(OzFileManager.LogSourceFileManager, LogLevel.Detail, "Install directory: " + appInstallDir);

            return appInstallDir;
        }
    }
}
