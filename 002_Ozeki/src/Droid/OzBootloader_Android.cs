/*
 * Installs the Android bootloader as the shared BootLoader instance.
 */
namespace Ozeki.Droid
{
	public class OzBootloader_Android : BootLoader
	{
		public static void TakeOver()
		{
			SetInstance(new OzBootloader_Android());
		}
	}
}
