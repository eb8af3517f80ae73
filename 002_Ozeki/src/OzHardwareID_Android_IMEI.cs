/*
 * Hardware identifier for the IMEI slot that always returns the fixed text "Android" rather than a
 * device value.
 */
namespace Ozeki
{
	namespace Droid
	{
    	public class OzHardwareID_Android_IMEI : OzHardwareID
		{
			public override OzHardwareIDLetter BetuKod { get { return OzHardwareIDLetter.IMEI; } protected set { } }
			
			public override string GetHardwareIDString()
			{
				return "Android";
			}
		}
	}
}
