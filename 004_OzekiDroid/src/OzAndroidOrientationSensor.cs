using Android.Content;
using Android.Hardware;
using Android.Runtime;
using Java.Lang;
using System;

namespace Ozeki.Droid
{
    /// <summary>
    /// By using the Android API, this class is able to determine the device orientation.
    /// Before usage, call the constructor to crate an instance of this class, then
    /// call the Start() method to begin receiving values. Use the Stop() method to
    /// release sensors and resources.
    /// </summary>
    public class OzAndroidOrientationSensor : Java.Lang.Object, ISensorEventListener
    {
        private SensorManager _sensorManager;
        private Sensor _accelerometer;
        private Sensor _magnetometer;

        /// <summary>
        /// Stays null until the first accelerometer reading; orientation is not computed before
        /// that.
        /// </summary>
        private float[] _gravity;
        private float[] _geomagnetic;

        /// <summary>
        /// GetRotationMatrix fills nine values as a 3x3 matrix; GetOrientation writes only the
        /// first three of the orientation array.
        /// </summary>
        private float[] _rotationMatrix;
        private float[] _orientation;

        private float _accelLast;
        private float _accelCurrent;
        /// <summary>
        /// Exponentially smoothed delta: each reading keeps 90% of the previous value and adds the
        /// new change, e.g. 0.9 * 2.0 + 0.5 = 2.3.
        /// </summary>
        private float _acceleration;

        /// <summary>
        /// Event args sent when the device Orientation values change.
        /// </summary>
        public event EventHandler<OzOrientationSensorArgs> OnOrientationChanged;

        /// <summary>
        /// Event args sent when the device accelerometer senses movement.
        /// </summary>
        public event EventHandler<OzAccelerationSensorArgs> OnAccelerationChanged;

        private static OzAndroidOrientationSensor _instance;
        private static readonly object _sync = new object();

        /// <summary>
        /// Provides a lazy singleton instance of this class.
        /// </summary>
        public static OzAndroidOrientationSensor Instance
        {
            get
            {
                if (_instance != null)
                    return _instance;

                // The same lock also serialises sensor callbacks, so callback work blocks instance
                // creation for that moment.
                lock (_sync)
                {
                    if (_instance != null)
                        return _instance;

                    _instance = new OzAndroidOrientationSensor();
                    return _instance;
                }
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public OzAndroidOrientationSensor()
        {
            // Setup sensors
            _sensorManager = OzFeatureAndroidSensors.GetSensorManager();
            _accelerometer = _sensorManager.GetDefaultSensor(SensorType.Accelerometer);
            _magnetometer = _sensorManager.GetDefaultSensor(SensorType.MagneticField);

            _rotationMatrix = new float[9];
            _orientation = new float[9];
        }

        /// <summary>
        /// Start the sensors and allow the sensor to receive updates.
        /// </summary>
        public void Start()
        {
            // The accelerometer uses a faster rate than the magnetometer; orientation updates
            // follow the slower magnetometer events.
            _sensorManager.RegisterListener(this, _accelerometer, SensorDelay.Ui);
            _sensorManager.RegisterListener(this, _magnetometer, SensorDelay.Normal);
        }

        /// <summary>
        /// Stop the sensors, thus the class will not consume resources when idle.
        /// </summary>
        public void Stop()
        {
            // Removes this listener from every sensor it was registered on.
            _sensorManager.UnregisterListener(this);
        }

        /// <inheritdoc />
        public void OnAccuracyChanged(Sensor sensor, [GeneratedEnum] SensorStatus accuracy)
        {

        }

        /// <inheritdoc />
        public void OnSensorChanged(SensorEvent e)
        {
            // Keeps the gravity and geomagnetic arrays from changing while orientation is computed
            // from them.
            lock (_sync)
            {
                if (e.Sensor.Type == SensorType.Accelerometer)
                {
                    // A new array is made each time rather than keeping e.Values, which the
                    // platform may reuse between events.
                    _gravity = new float[3] { e.Values[0], e.Values[1], e.Values[2] };

                    float x = _gravity[0];
                    float y = _gravity[1];
                    float z = _gravity[2];

                    _accelLast = _accelCurrent;
                    _accelCurrent = (float)System.Math.Sqrt(x * x + y * y + z * z);
                    float delta = _accelCurrent - _accelLast;

                    // On the first reading the last magnitude is 0, so the delta equals the full
                    // magnitude (about 9.8 at rest); it is set to 0 so that gravity is not
                    // reported as movement.
                    if (delta == _accelCurrent)
                    {
                        delta = 0.0f;
                    }

                    _acceleration = (_acceleration * 0.9f) + delta;

                    CallOnAccelerationChanged(_acceleration, e.Accuracy, e.Timestamp);
                }

                if (e.Sensor.Type == SensorType.MagneticField)
                {
                    _geomagnetic = new float[3] { e.Values[0], e.Values[1], e.Values[2] };

                    // Orientation needs both readings; it is skipped until an accelerometer event
                    // has arrived.
                    if (_gravity != null && _geomagnetic != null)
                    {
                        // Returns false when the readings give no usable matrix, e.g. in free
                        // fall, and then no event is raised.
                        if (SensorManager.GetRotationMatrix(_rotationMatrix, null, _gravity, _geomagnetic))
                        {
                            SensorManager.GetOrientation(_rotationMatrix, _orientation);

                            // GetOrientation gives radians: index 0 is azimuth, 1 pitch and 2
                            // roll.
                            double azimuth = toDegrees(_orientation[0]);
                            double pitch = toDegrees(_orientation[1]);
                            double roll = toDegrees(_orientation[2]);

                            // The accuracy is fixed at medium here, not taken from the event.
                            OzOrientationData_Android data = new OzOrientationData_Android(azimuth, pitch, roll, SensorStatus.AccuracyMedium, e.Timestamp);

                            CallOnOrientationChanged(data);
                        }
                    }
                }
            }
        }

        private double toDegrees(double angle)
        {
            // For example, 1.5708 radians becomes about 90 degrees.
            return angle * (180.0 / System.Math.PI);
        }

        private void CallOnAccelerationChanged(double accel, SensorStatus accuracy, long timestamp)
        {
            var args = new OzAccelerationSensorArgs(accel, accuracy, timestamp);
            this.OnAccelerationChanged.Raise(this, args);
        }

        private void CallOnOrientationChanged(OzOrientationData_Android data)
        {
            var args = new OzOrientationSensorArgs(data);
            this.OnOrientationChanged.Raise(this, args);
        }
    }
}
