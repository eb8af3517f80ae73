// Stand-in for the Android API: Android.Hardware.Sensor, one sensor of the phone.
namespace Android.Hardware
{
    public sealed class Sensor : Java.Lang.Object
    {
        /// <summary>
        /// A sensor of the given type, named as the phone lists it.
        /// </summary>
        public Sensor(SensorType type, int id)
        {
            Type = type;
            Id = id;
            StringType = "android.sensor." + type.ToString().ToLowerInvariant();
            Name = "Phone " + type + " Sensor";
        }

        public int Id { get; }
        public SensorType Type { get; }
        public string StringType { get; }
        public string Name { get; }
        public string Vendor => "generic";
        public int Version => 1;
        public float Power => 0.5f;
        public float Resolution => 0.01f;
        public float MaximumRange => 1000f;
    }
}
