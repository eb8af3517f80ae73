namespace Ozeki
{
    /// <summary>
    /// The rotation angles of a device, in degrees.
    /// </summary>
    public class OzOrientationData
    {
        public double Azimuth { get; private set; }
        public double Pitch { get; private set; }
        public double Roll { get; private set; }

        public OzOrientationData()
        {
        }

        public OzOrientationData(double azimuth, double pitch, double roll)
        {
            Azimuth = azimuth;
            Pitch = pitch;
            Roll = roll;
        }
    }
}
