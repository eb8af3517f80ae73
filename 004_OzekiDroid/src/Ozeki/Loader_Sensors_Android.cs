/*
 * CreateFeatures passes six sensor-related features to the feature manager. CreateTypes and
 * CreateApps have empty bodies, so this loader registers no types or apps of its own.
 */
namespace Ozeki
{
	///<summary>
	///Adds the features of the phone's sensors, battery, flashlight, NFC reader and GPS.
	///</summary>
	public class Loader_Sensors_Android : OzLoader
	{
		public override void CreateTypes(object context)
		{
		}

		public override void CreateFeatures(object context)
		{
			// Each feature comes from its Instance property, so calling this again hands over the
			// same objects.
			OzFeatureManager.Instance.Add(Ozeki.Droid.OzFeatureAndroidSensors.Instance);
			OzFeatureManager.Instance.Add(Ozeki.Droid.OzFeatureAndroidOrientationSensor.Instance);
			OzFeatureManager.Instance.Add(Ozeki.Droid.OzFeatureAndroidGPS.Instance);
			OzFeatureManager.Instance.Add(Ozeki.Droid.OzFeatureNFCReader.Instance);
			OzFeatureManager.Instance.Add(Ozeki.Droid.OzFeatureChargingMonitor.Instance);
			OzFeatureManager.Instance.Add(Ozeki.Droid.OzFeatureFlashlight.Instance);
		}

		public override void CreateApps(object context)
		{
		}
	}
}
