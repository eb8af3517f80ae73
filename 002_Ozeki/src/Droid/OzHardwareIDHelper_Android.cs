/*
 * Android hardware ID helper: Init first replaces the HDD information provider, then fills the
 * CPU, mass-storage, network and IMEI identifier slots; TakeOver installs this helper as the
 * shared instance.
 */
namespace Ozeki.Droid
{
	public  class OzHardwareIDHelper_Android : OzBaseHardwareIDHelper
	{
		protected

			override
			void Init()
		{
			OzHDDInformationProvider_Android.TakeOver();

			HardwareIDCPU = new OzHardwareID_Linux_CPU();
			HardwareIDMassStorage = new Ozeki.OzHardwareID_PIOrAndroid_SDCard();
			HardwareIDNetwork = new OzHardwareID_Android_WiFi_MAC();
			IMEI = new OzHardwareID_Android_IMEI();
		}

		public

			static
			void TakeOver()
		{
			SetInstance(new OzHardwareIDHelper_Android());
		}
	}
}
