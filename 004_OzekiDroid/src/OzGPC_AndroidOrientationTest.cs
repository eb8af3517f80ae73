/*
 * Builds a test panel for an orientation sensor connection. The constructor subscribes to the
 * sensor's movement event, and each movement is written to the panel's event log. GetTestGPC
 * creates a button; clicking it reads the sensor's current orientation and reports it, but only
 * while the connection is connected. Dispose undoes the subscriptions and releases the button
 * under the SYNC lock.
 */
namespace Ozeki.Droid
{
    /// <summary>
    /// An Orientation sensor Test GPC.
    /// </summary>
    public class OzGPC_AndroidOrientationTest : OzGPC_Device
    {
        /// <summary>
        /// Button that can be clicked to get the current Orientation values.
        /// </summary>
        private OzGPC_Button _buttonGetOrientation;

        /// <summary>
        /// The keyword new hides the base property with a typed one; the as cast yields null when
        /// the base device is not an OzC_OrientationSensorAndroid.
        /// </summary>
        public new OzC_OrientationSensorAndroid ControlledDevice => base.ControlledDevice as OzC_OrientationSensorAndroid;

        public OzGPC_AndroidOrientationTest(OzC_OrientationSensorAndroid sensor)
            : base(controlledDevice: sensor)
        {
            ControlledDevice.OnMovementdetected += ControlledDevice_OnAccelerationChanged;
        }

        /// <inheritdoc />
        public override OzGPC GetTestGPC()
        {
            // The button is stored in a field so that Dispose can detach its click handler and
            // dispose it.
            _buttonGetOrientation = new OzGPC_Button("Get orientation");
            _buttonGetOrientation.JS.OnClick += this.GetOrientation_OnClick;

            return _buttonGetOrientation;
        }

        private void ControlledDevice_OnAccelerationChanged(object sender, OzAccelerationSensorArgs e)
        {
            AppendEvent($"Device movement detected. Acceleration: {e.Acceleration}, Accuracy: {e.Accuracy}");
        }

        private void GetOrientation_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            if (ControlledDevice != null)
            {
                // When the sensor is not connected, the click only writes a log entry and adds
                // nothing to the panel's event list.
                if (ControlledDevice.ConnectionState == OzConnectionState.CONNECTED)
                {
                    OzOrientationData_Android data = ControlledDevice.Orientation;
                    string msg = $"Device orientation - Azimuth: {data.Azimuth}, Pitch: {data.Pitch}, Roll: {data.Roll}";

                    AppendEvent(msg);
                    OzLogger.Log(ControlledDevice.LogSource, LogLevel.Info, msg);
                }
                else
                {
                    OzLogger.Log(ControlledDevice.LogSource, LogLevel.Info, "Unable to get orientation values, sensor is not connected.");
                }
            }
        }

        /// <inheritdoc />
        public override void Dispose()
        {
            // The dispose check runs before and again inside the lock, so concurrent Dispose calls
            // run the cleanup once.
            if (IsDisposed)
                return;

            lock (SYNC)
            {
                if (IsDisposed)
                    return;

                if (ControlledDevice != null)
                {
                    // Removing the handler stops the sensor from holding a reference to this panel
                    // and calling AppendEvent after disposal.
                    ControlledDevice.OnMovementdetected -= ControlledDevice_OnAccelerationChanged;
                }

                if (_buttonGetOrientation != null)
                {
                    _buttonGetOrientation.JS.OnClick -= this.GetOrientation_OnClick;
                    _buttonGetOrientation.Dispose();
                    _buttonGetOrientation = null;
                }

                // The base class is disposed last, after this class's own handlers and button have
                // been released.
                base.Dispose();
            }
        }
    }
}
