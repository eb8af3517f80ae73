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
            return key == FlashInfoAvailable ? (object)_flash : null;
        }
    }
}
