/*
 * Installs the Android implementations into the shared provider slots and registers the browser
 * feature. CreateTypes calls each provider's TakeOver, sets the tray icon type, unpacks the
 * bundled assets and marks port availability as not supplied by the OS. CreateFeatures runs the
 * static TakeOver, and CreateApps does nothing.
 */
namespace Ozeki
{
	using Ozeki.Droid;

	public class Loader_Android : OzLoader
	{
		public override void CreateTypes(object context)
		{
            OzCertProvider_Android.TakeOver();
            OzHttpSSLBindingManagerFactory_Android.TakeOver();
            // Only the memory provider takes the context here, because it pulls the
            // ActivityManager from it.
            OzMemoryInformationProvider_Android.TakeOver(context);
            OzLicenseDataFileHandler_Android.TakeOver();
            OzRSAKeyProvider_Android.TakeOver();

            OzFeatureTrayIcon.TrayIconProviderType = typeof(OzTrayIconAndroid);
            OzImageWrapper_Android.TakeOver();
            OzLocationMarkerImage_Android.TakeOver();
            OzFileWatcherFactory_Android.TakeOver();

            // Needs the same context, since asset access goes through the Android Context.
            OzEmbeddedResourceManager_Android.UnPackAssetResources(context);

			OzPortResourceManager_Mini.PortAvailabilityProvidedByOS = false;
		}

		public override void CreateFeatures(object context)
		{
            TakeOver();
		}
					
        public override void CreateApps(object context)
		{
			
		}

		public static void TakeOver()
		{
            OzFeatureBrowser.BrowserProviderType = typeof(OzWebBrowserWebView);
			(OzFeatureBrowser.Instance as OzFeature).AddDependency(OzFeatureAndroid.Instance);
			OzFeatureManager.Instance.Add(OzFeatureBrowser.Instance.Setup());

            // The saved flag from Select is not read afterwards.
            bool saved;
            OzConfigManager.Instance.Select<OzConf_AndroidStartup>("Android startup", out saved);
        }
    }
}
