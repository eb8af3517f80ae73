/*
 * Lists storage volumes as ready drives whose name starts with /storage/, excluding
 * /storage/emulated/legacy. Any exception yields an empty list.
 */
namespace Ozeki
{
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;

	public class OzHDDInformationProvider_Android : OzHDDInformationProvider
	{
		public static void TakeOver()
		{
			SetInstance(new OzHDDInformationProvider_Android());
        }

		public override List<DriveInfo> GetDriveInfos()
		{
			try
			{
				return DriveInfo.GetDrives().Where(x => x.IsReady && (x.Name.StartsWith("/storage/")) && !x.Name.StartsWith("/storage/emulated/legacy")).ToList();
            }
			catch
			{
				// ignored
			}
			
			return new List<DriveInfo>(0);
        }

		public override string Name(int index)
		{
			// Every index gets the same label, whichever drive it refers to.
			return "Internal storage";
        }

		public override void Stop()
		{
			// Leave it empty
		}
	}
}
