/*
 * Sets the license handler's Ozeki folder to an Ozeki directory at the external storage root.
 */
namespace Ozeki
{
	using System.IO;

	using Android.OS;

	public class OzLicenseDataFileHandler_Android
	{
		public static void TakeOver()
		{
            OzLicenseDateFileHandler.OzekiFolder = Path.Combine(Environment.ExternalStorageDirectory.AbsolutePath, "Ozeki");
        }
	}
}
