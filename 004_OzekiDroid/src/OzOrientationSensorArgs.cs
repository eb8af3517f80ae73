using System;

namespace Ozeki.Droid
{
    /// <summary>
    /// A class that can transmit information regarding the orientation of an Android device.
    /// </summary>
    public class OzOrientationSensorArgs : EventArgs
    {
        /// <summary>
        /// The data trasmitted by the OrientationSensor.
        /// </summary>
        public OzOrientationData_Android Data { get; private set; }

        /// <summary>
        /// The data object is kept by reference, not copied.
        /// </summary>
        public OzOrientationSensorArgs(OzOrientationData_Android data)
        {
            this.Data = data;
        }
    }
}
