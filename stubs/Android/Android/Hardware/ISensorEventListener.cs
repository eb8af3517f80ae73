// Stand-in for the Android API: Android.Hardware.ISensorEventListener.
namespace Android.Hardware
{
    public interface ISensorEventListener
    {
        void OnAccuracyChanged(Sensor sensor, SensorStatus accuracy);
        void OnSensorChanged(SensorEvent e);
    }
}
