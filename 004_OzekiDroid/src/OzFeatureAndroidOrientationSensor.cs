/*
 * Lazily creates a single instance of the orientation sensor feature. When the feature starts, it
 * makes sure the connection manager holds one OzC_OrientationSensorAndroid connection, creating
 * and adding one if none exists.
 */
using System;
using System.Linq;

namespace Ozeki.Droid
{
    /// <summary>
    /// Feature for polling Android Orientation Sensor.
    /// </summary>
    [OzA_NiceTypeName("Android Orientation Sensor")]
    public class OzFeatureAndroidOrientationSensor : OzFeature
    {
        static readonly object _sync = new object();

        static OzFeatureAndroidOrientationSensor _instance;

        /// <summary>
        /// Lazy Singleton instance.
        /// </summary>
        public static OzFeatureAndroidOrientationSensor Instance
        {
            get
            {
                // This fast path reads the field without taking the lock once the instance exists.
                if (_instance != null)
                    return _instance;

                lock (_sync)
                {
                    // The field is checked again under the lock so that two threads racing past
                    // the first check create only one instance.
                    if (_instance != null)
                        return _instance;

                    _instance = new OzFeatureAndroidOrientationSensor();
                    return _instance;
                }
            }
        }

        /// <summary>
        /// The constructor is protected, so outside code has to go through Instance.
        /// </summary>
        protected OzFeatureAndroidOrientationSensor()
            : base() { }

        protected override void DoStart()
        {
            base.DoStart();

            // SingleOrDefault throws if more than one orientation connection is already
            // registered.
            OzC conn = OzConnectionManager.Instance.Select().Query().SingleOrDefault(x => x is OzC_OrientationSensorAndroid);
            if (conn == null)
            {
                conn = new OzC_OrientationSensorAndroid();
                // A new connection is added only when none was found, so repeated starts reuse the
                // existing one.
                OzConnectionManager.Instance.AddProtectedItem(conn);
            }
        }
    }
}
