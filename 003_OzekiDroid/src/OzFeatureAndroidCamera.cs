/*
 * Registers OzC_AndroidCamera as a camera connection type. When started, it walks the devices that
 * OzWebCameraFactory lists and adds a protected connection for each device that no Android camera
 * connection yet matches by DeviceID. When stopped, it disconnects the Android camera connections
 * that are connected. Instance creates the single feature object on first use, under a static
 * lock.
 */
using System.Linq;

namespace Ozeki.Droid
{
    /// <summary>
    /// The Android camera feature: one camera connection for each camera of the phone, connected at
    /// startup.
    /// </summary>
    [OzA_NiceTypeName("Android camera")]
    public class OzFeatureAndroidCamera : OzFeature
    {
        private static readonly object _sync = new object();
        private static OzFeatureAndroidCamera _instance;

        public static OzFeatureAndroidCamera Instance
        {
            get
            {
                // Every read takes the lock, so two threads asking at once still share one feature
                // object.
                lock (_sync)
                    return _instance ?? (_instance = new OzFeatureAndroidCamera());
            }
        }

        /// <summary>
        /// Protected, so outside code reaches the feature only through Instance.
        /// </summary>
        protected OzFeatureAndroidCamera()
        {
        }

        protected override void DoRegisterTypes()
        {
            OzTypeSelector_Reg<OzC_Camera>.RegisterType(typeof(OzC_AndroidCamera));
        }

        protected override void DoStart()
        {
            foreach (var device in OzWebCameraFactory.Instance.GetDevices())
            {
                var camera = OzConnectionManager.Instance.GetItems().OfType<OzC_AndroidCamera>()
                    .FirstOrDefault(c => c.Settings?.DeviceID == device.MonikerString);
                // A camera that already has a connection, for example from an earlier start, is
                // skipped and keeps its own settings, so restarting adds no duplicates.
                if (camera != null)
                    continue;
                camera = new OzC_AndroidCamera { Settings = new OzVideoDeviceSettings { DeviceID = device.MonikerString } };
                // Only newly created connections get ConnectOnStartup set here.
                camera.Config.ConnectOnStartup = true;
                OzConnectionManager.Instance.AddProtectedModifiableItem(camera);
            }
        }

        protected override void DoStop()
        {
            // Connections in any other state are left as they are.
            foreach (var camera in OzConnectionManager.Instance.GetItems().OfType<OzC_AndroidCamera>().Where(c => c.ConnectionState == OzConnectionState.CONNECTED))
                camera.Disconnect("");
        }
    }
}
