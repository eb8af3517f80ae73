/*
 * Registers Android implementations through the OzLoader hooks. CreateTypes calls TakeOver on the
 * Android webcam and MJPEG video receiver factories, CreateFeatures adds the Android sound player,
 * camera and vision features to the shared OzFeatureManager, and CreateApps adds nothing.
 */
using Android.Hardware;
using Android.Views;
using Ozeki.Droid;
using Java.Lang;
using Ozeki.Media;
using Java.IO;

namespace Ozeki
{
    //Loader class for the Ozeki.Platform.Ext.AV.Android library.
    public class Loader_AV_Android : OzLoader
    {
        public override void CreateTypes(object context)
        {
            OzWebCameraFactoryAndroid.TakeOver();
            OzMJPEGVideoReceiverFactory_Android.TakeOver();
        }

        public override void CreateFeatures(object context)
        {
            // Each feature passed to Add is its class's static Instance, so repeated loader runs
            // hand over the same objects.
            OzFeatureManager.Instance.Add(OzFeatureSoundPlayerAndroid.Instance);
            OzFeatureManager.Instance.Add(OzFeatureAndroidCamera.Instance);
            OzFeatureManager.Instance.Add(OzFeatureAndroidVision.Instance);
        }

        public override void CreateApps(object context)
        {
        }
    }
}
