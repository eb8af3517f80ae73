/*
 * Registers the face and text vision types and names the camera and sound player features as
 * dependencies. When started, it adds the missing vision connections, but only if at least one
 * Android camera connection exists by then. When stopped, it disconnects the connected
 * OzVision_Android items.
 */
using System.Linq;

namespace Ozeki.Droid
{
    /// <summary>
    /// The Android vision feature: a face detector and a text reader connection on the phone's cameras
    /// (when it has any), which the user connects.
    /// </summary>
    [OzA_NiceTypeName("Android vision")]
    public class OzFeatureAndroidVision : OzFeature
    {
        private static readonly object _sync = new object();
        private static OzFeatureAndroidVision _instance;

        public static OzFeatureAndroidVision Instance
        {
            get
            {
                lock (_sync)
                    return _instance ?? (_instance = new OzFeatureAndroidVision());
            }
        }

        protected OzFeatureAndroidVision()
        {
        }

        /// <summary>
        /// DoStart below checks for the camera connections that the camera feature's DoStart adds.
        /// </summary>
        protected override OzFeature[] DoGetDependencies()
        {
            return new OzFeature[] { OzFeatureAndroidCamera.Instance, OzFeatureSoundPlayerAndroid.Instance };
        }

        protected override void DoRegisterTypes()
        {
            OzTypeSelector_Reg<Vision.OzVisionBase>.RegisterType(typeof(OzVision_Android_Face));
            OzTypeSelector_Reg<Vision.OzVisionBase>.RegisterType(typeof(OzVision_Android_Text));
        }

        protected override void DoStart()
        {
            // With no camera connection, nothing is added on this start. A later start, after
            // cameras appear, adds them.
            if (!OzConnectionManager.Instance.GetItems().OfType<OzC_AndroidCamera>().Any())
                return;
            // The face and text checks are separate, so one connection that is missing is added
            // again without duplicating the other.
            if (!OzConnectionManager.Instance.GetItems().OfType<OzVision_Android_Face>().Any())
                OzConnectionManager.Instance.AddProtectedModifiableItem(new OzVision_Android_Face());
            if (!OzConnectionManager.Instance.GetItems().OfType<OzVision_Android_Text>().Any())
                OzConnectionManager.Instance.AddProtectedModifiableItem(new OzVision_Android_Text());
        }

        protected override void DoStop()
        {
            // Only connected vision items are disconnected, with an empty reason.
            foreach (var vision in OzConnectionManager.Instance.GetItems().OfType<OzVision_Android>().Where(c => c.ConnectionState == OzConnectionState.CONNECTED))
                vision.Disconnect("");
        }
    }
}
