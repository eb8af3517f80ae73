/*
 * A lazily created singleton feature. On start, and only when Play services are available, it
 * makes sure one OzC_GPSAndroid connection exists, registering a new protected one that does not
 * connect on startup.
 */
using System.Linq;

namespace Ozeki.Droid
{
	[OzA_NiceTypeName("Android GPS")]
	public class OzFeatureAndroidGPS : OzFeature
	{
		private static OzFeatureAndroidGPS _instance = null;
		public static OzFeatureAndroidGPS Instance
		{
			get
			{
				if (_instance != null) { return _instance; }
				lock (_sync)
				{
					if (_instance != null) { return _instance; }

					_instance = new OzFeatureAndroidGPS();

					return _instance;
				}
			}
		}

		protected OzFeatureAndroidGPS() : base()
		{

		}

		protected override void DoStart()
		{
			base.DoStart();
			if (!OzAndroidGPS.IsPlayServicesAvailable()) { return; }

			// SingleOrDefault throws if more than one GPS connection is registered.
			OzC gps = OzConnectionManager.Instance.Select().Query().SingleOrDefault(x => x is OzC_GPSAndroid);
			if (gps == null)
			{
				gps = new OzC_GPSAndroid();
				gps.Config.ConnectOnStartup = false;
				OzConnectionManager.Instance.AddProtectedItem(gps);
			}
		}

		private static object _sync = new object();
	}
}
