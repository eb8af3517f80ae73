/*
 * Copies the app's bundled Android assets under "Resources" into the same relative paths below
 * OzFileManager.DataDir, recursing through subfolders. UnPackAssetResources stores the context in
 * a static field that UnPackAssetDirectory reads, so it must be the entry point. A failure on one
 * entry is logged, and the walk moves on to the next.
 */
namespace Ozeki
{
	using System;
	using System.IO;

	public class OzEmbeddedResourceManager_Android
	{
		static OzLogSource LogSource = OzLogSource.Create("Assets");
		/// <summary>
		/// Null when the passed context is not an Android Context. The first Assets access then
		/// throws outside any catch.
		/// </summary>
		static Android.Content.Context AndroidExecutionContext;
		public static void UnPackAssetResources(object context)
		{
			OzLogger.Log(LogSource, LogLevel.Routine, "Unpacking asset resources...");
			OzFileManager.CreateDirIfNe(Path.Combine(OzFileManager.DataDir, "Resources"));
			AndroidExecutionContext = context as Android.Content.Context;
			UnPackAssetDirectory("Resources");
		}

		private static void UnPackAsset(string name, Stream sourceFile)
		{
			try
			{
                string destination = Path.Combine(OzFileManager.DataDir, name);
                // FileMode.Create truncates an existing file, so each unpack replaces earlier
                // copies.
                FileStream fileToSave = File.Open(destination, FileMode.Create);
                OzLogger.Log(LogSource, LogLevel.Routine, "Unpacking asset: " + name + ", destination: " + destination);

                byte[] buffer = new byte[1024];    // 1KB
                int readBytes = 0;
                // Copies in 1024-byte chunks until Read returns 0 at the end of the asset stream.
                while (sourceFile.CanRead)
                {
                    readBytes = sourceFile.Read(buffer, 0, 1024);
                    if (readBytes == 0)
                    {
                        break;
                    }

                    fileToSave.Write(buffer, 0, readBytes);
                }

                sourceFile.Close();
                fileToSave.Close();
            }
			catch(Exception ex)
			{
				OzLogger.Log(LogSource, LogLevel.Error, "Exception occured while unpacking asset: " + name + ". Message: " + ex);
			}
		}

        static void UnPackAssetDirectory(string dir)
        {
            OzFileManager.CreateDirIfNe(Path.Combine(OzFileManager.DataDir, dir));
            var assets = AndroidExecutionContext.Assets;
            foreach (var file in assets.List(dir))
            {
                try
                {
                    // Any name with a dot is treated as a file and opened. Any name without one is
                    // treated as a folder and walked.
                    if (file.Contains("."))
                    {
                        // Asset paths are relative to the asset root with '/' separators. The same
                        // string is combined with DataDir as the destination.
                        UnPackAsset(dir + "/" + file, assets.Open(dir + "/" + file));
                    }
                    else
                    {
                        UnPackAssetDirectory(dir + "/" + file);
                    }
                }
                catch (Exception ex)
                {
                    OzLogger.Log(LogSource, LogLevel.Error, "Exception occured while unpacking asset: " + file + ". Message: " + ex);
                }
            }
        }
	}
}
