// Stand-in for the Android API: Android.Hardware.SensorManager, the phone's sensors and their listeners.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.Hardware
{
    /// <summary>
    /// The phone has the sensors in Present; a reading the device is given (Report) reaches every
    /// listener registered on a sensor of its type, and fires the requested one-shot triggers.
    /// </summary>
    public sealed class SensorManager : Java.Lang.Object
    {
        /// <summary>
        /// The sensors of the phone (a plain phone by default; the device can change the list).
        /// </summary>
        public static List<SensorType> Present { get; set; } = new List<SensorType>
        {
            SensorType.Accelerometer, SensorType.MagneticField, SensorType.Gyroscope, SensorType.Light,
            SensorType.Pressure, SensorType.Proximity, SensorType.Gravity, SensorType.LinearAcceleration,
            SensorType.RotationVector, SensorType.GameRotationVector, SensorType.SignificantMotion,
            SensorType.StepCounter
        };

        static readonly object _sync = new object();
        static readonly List<KeyValuePair<ISensorEventListener, Sensor>> _listeners = new List<KeyValuePair<ISensorEventListener, Sensor>>();
        static readonly List<KeyValuePair<TriggerEventListener, Sensor>> _triggers = new List<KeyValuePair<TriggerEventListener, Sensor>>();
        static List<Sensor> _sensors;
        static List<SensorType> _sensorsOf;

        static List<Sensor> Sensors
        {
            get
            {
                lock (_sync)
                {
                    if (_sensorsOf != Present)
                    {
                        _sensorsOf = Present;
                        _sensors = Present.Select((type, i) => new Sensor(type, i + 1)).ToList();
                    }
                    return _sensors;
                }
            }
        }

        public IList<Sensor> GetSensorList(SensorType type)
        {
            return Sensors.Where(s => type == SensorType.All || s.Type == type).ToList();
        }

        public Sensor GetDefaultSensor(SensorType type)
        {
            return Sensors.FirstOrDefault(s => s.Type == type);
        }

        public bool RegisterListener(ISensorEventListener listener, Sensor sensor, SensorDelay rate)
        {
            if (listener == null || sensor == null)
                return false;
            lock (_sync)
                _listeners.Add(new KeyValuePair<ISensorEventListener, Sensor>(listener, sensor));
            return true;
        }

        /// <summary>
        /// Removes the listener from every sensor.
        /// </summary>
        public void UnregisterListener(ISensorEventListener listener)
        {
            lock (_sync)
                _listeners.RemoveAll(x => x.Key == listener);
        }

        public bool RequestTriggerSensor(TriggerEventListener listener, Sensor sensor)
        {
            if (listener == null || sensor == null)
                return false;
            lock (_sync)
            {
                if (!_triggers.Any(x => x.Key == listener && x.Value == sensor))
                    _triggers.Add(new KeyValuePair<TriggerEventListener, Sensor>(listener, sensor));
            }
            return true;
        }

        public bool CancelTriggerSensor(TriggerEventListener listener, Sensor sensor)
        {
            lock (_sync)
                return _triggers.RemoveAll(x => x.Key == listener && x.Value == sensor) > 0;
        }

        /// <summary>
        /// A reading of the phone's sensor of this type: false when the phone has no such sensor.
        /// One-shot trigger requests are used up by it.
        /// </summary>
        public static bool Report(SensorType type, float[] values)
        {
            var sensor = Sensors.FirstOrDefault(s => s.Type == type);
            if (sensor == null)
                return false;
            long timestamp = Environment.TickCount64 * 1000000L;
            List<ISensorEventListener> listeners;
            List<TriggerEventListener> triggers;
            lock (_sync)
            {
                listeners = _listeners.Where(x => x.Value == sensor).Select(x => x.Key).ToList();
                triggers = _triggers.Where(x => x.Value == sensor).Select(x => x.Key).ToList();
                _triggers.RemoveAll(x => x.Value == sensor);
            }
            foreach (var listener in listeners)
                listener.OnSensorChanged(new SensorEvent(sensor, values, timestamp));
            foreach (var trigger in triggers)
                trigger.OnTrigger(new TriggerEvent());
            return true;
        }

        /// <summary>
        /// The rotation matrix (3x3 or 4x4, row major) that turns device coordinates into world
        /// coordinates (East, North, Up), from gravity and the geomagnetic field; false in free fall
        /// or near the magnetic poles. The inclination matrix is not filled.
        /// </summary>
        public static bool GetRotationMatrix(float[] R, float[] I, float[] gravity, float[] geomagnetic)
        {
            float ax = gravity[0], ay = gravity[1], az = gravity[2];
            float normsqA = ax * ax + ay * ay + az * az;
            const float g = 9.81f;
            if (normsqA < 0.01f * g * g)
                return false;
            float ex = geomagnetic[0], ey = geomagnetic[1], ez = geomagnetic[2];
            // East is the cross product of the field and the up vector.
            float hx = ey * az - ez * ay;
            float hy = ez * ax - ex * az;
            float hz = ex * ay - ey * ax;
            float normH = (float)Math.Sqrt(hx * hx + hy * hy + hz * hz);
            if (normH < 0.1f)
                return false;
            float invH = 1.0f / normH;
            hx *= invH; hy *= invH; hz *= invH;
            float invA = 1.0f / (float)Math.Sqrt(normsqA);
            ax *= invA; ay *= invA; az *= invA;
            // North is up crossed with east.
            float mx = ay * hz - az * hy;
            float my = az * hx - ax * hz;
            float mz = ax * hy - ay * hx;
            if (R != null)
            {
                if (R.Length == 9)
                {
                    R[0] = hx; R[1] = hy; R[2] = hz;
                    R[3] = mx; R[4] = my; R[5] = mz;
                    R[6] = ax; R[7] = ay; R[8] = az;
                }
                else if (R.Length == 16)
                {
                    R[0] = hx; R[1] = hy; R[2] = hz; R[3] = 0;
                    R[4] = mx; R[5] = my; R[6] = mz; R[7] = 0;
                    R[8] = ax; R[9] = ay; R[10] = az; R[11] = 0;
                    R[12] = 0; R[13] = 0; R[14] = 0; R[15] = 1;
                }
            }
            return true;
        }

        /// <summary>
        /// Azimuth, pitch and roll in radians from a rotation matrix, written to the first three
        /// values.
        /// </summary>
        public static float[] GetOrientation(float[] R, float[] values)
        {
            if (R.Length == 9)
            {
                values[0] = (float)Math.Atan2(R[1], R[4]);
                values[1] = (float)Math.Asin(-R[7]);
                values[2] = (float)Math.Atan2(-R[6], R[8]);
            }
            else
            {
                values[0] = (float)Math.Atan2(R[1], R[5]);
                values[1] = (float)Math.Asin(-R[9]);
                values[2] = (float)Math.Atan2(-R[8], R[10]);
            }
            return values;
        }
    }
}
