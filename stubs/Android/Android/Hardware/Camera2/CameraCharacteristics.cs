// Stand-in for the Android API: Android.Hardware.Camera2.CameraCharacteristics of one camera.
namespace Android.Hardware.Camera2
{
    public sealed class CameraCharacteristics : Java.Lang.Object
    {
        /// <summary>
        /// The name of one characteristic.
        /// </summary>
        public sealed class Key : Java.Lang.Object
        {
            internal Key(string name)
            {
                Name = name;
            }

            public string Name { get; }
        }

        public static readonly Key FlashInfoAvailable = new Key("android.flash.info.available");
        public static readonly Key SensorOrientation = new Key("android.sensor.orientation");
        public static readonly Key ScalerStreamConfigurationMap = new Key("android.scaler.streamConfigurationMap");

        readonly bool _flash;

        internal CameraCharacteristics(bool flash)
        {
            _flash = flash;
        }

        /// <summary>
        /// The value of the characteristic (boxed), null for one the camera does not report.
        /// </summary>
        public object Get(Key key)
        {
            if (key == SensorOrientation)
                return Android.Runtime.CameraPicture.SensorOrientation;
            if (key == ScalerStreamConfigurationMap)
                return new Params.StreamConfigurationMap();
            return key == FlashInfoAvailable ? (object)_flash : null;
        }
    }
}
