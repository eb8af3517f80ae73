/*
 * Loader that registers the Android SMS feature singleton with the feature manager; it creates no
 * types or apps.
 */
using System.IO;

namespace Ozeki
{
	///<summary>
	///File Loader
	///</summary>
	public class Loader_SMS_Android : OzLoader
	{
		public override void CreateTypes(object context)
		{
			
		}

		public override void CreateFeatures(object context)
		{			
		    OzFeatureManager.Instance.Add(Ozeki.Droid.OzFeatureAndroidSMS.Instance);
		}
		
		public override void CreateApps(object context)
		{
		}
	}
}
