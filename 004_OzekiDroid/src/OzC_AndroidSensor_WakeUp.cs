namespace Ozeki.Droid
{
    using Android.Hardware;
    using System.Runtime.Serialization;

    /// <summary>
    /// Wake up sensor. A special variation of the <see cref="OzC_AndroidSensor"/>.
    /// The sensor which has this feature holds a wakeup lock and sends a notification.
    /// You can create your own sensor device by
    /// deriving from this class. Add the appropriate DataContractAttribute attribute and value
    /// and you can add this sensor as a custom device to Ozeki Phone SMS Gateway.
    /// </summary>
    [DataContract(Namespace = OzC_Android.BaseNamespace, Name = "OzC_AndroidSensor_WakeUp")]
    public class OzC_AndroidSensor_WakeUp : OzC_AndroidSensor
    {
        private OzAndroidTriggerEventListener _eventListener;

        /// <summary>
        /// Creates a test message from the sensor event,
        /// which can be sent as SMS, E-mail or Notifications.
        /// </summary>
        /// <param name="e">Sensor event.</param>
        /// <returns>Text message.</returns>
        protected override string GetValueMessage(SensorEvent e)
        {
            // This generic text is used because trigger events carry no readings to format.
            // Subclasses override it with a specific message.
            return "Event occured.";
        }

        /// <summary>
        /// Initializes the listener and after this,
        /// it calls <see cref="PerformInitLoadedOrCreated4"/>.
        /// </summary>
        protected sealed override void PerformInitLoadedOrCreated3(OzCreateAction createAction)
        {
            // The listener must exist before registration. RegisterSensorListener does nothing
            // while it is null.
            this._eventListener = new OzAndroidTriggerEventListener();
            // This override is sealed so the listener is always created. Subclasses extend the
            // step through this hook instead.
            this.PerformInitLoadedOrCreated4(createAction);
        }

        /// <summary>
        /// This method can be overridden in the derived classes.
        /// The code in this method will be executed after the appropriate
        /// constructor called by the system.
        /// </summary>
        protected virtual void PerformInitLoadedOrCreated4(OzCreateAction createAction)
        {
            /* This method is empty by default. */
        }

        #region Methods related to the bindings
        /// <summary>
        /// Registers the sensor listener to the Android sensor manager.
        /// </summary>
        protected override void RegisterSensorListener()
        {
            // Registration is skipped before initialization or when no sensor is bound.
            if (this._eventListener == null || this._sensor == null)
            {
                return;
            }

            SensorManager sensorManager = OzFeatureAndroidSensors.GetSensorManager();

            // A handler is added on every register, and UnRegisterSensorListener removes one.
            // Register and unregister calls must stay paired so the handler does not fire twice.
            this._eventListener.OnTriggered += this._eventListener_OnTriggered;
            sensorManager.RequestTriggerSensor(this._eventListener, this._sensor);
        }

        /// <summary>
        /// Unregisters the sensor listener from the Android sensor manager.
        /// </summary>
        protected override void UnRegisterSensorListener()
        {
            if (this._eventListener == null || this._sensor == null)
            {
                return;
            }

            // The handler is removed before cancelling, so no notification is sent for a trigger
            // that arrives during cancellation.
            this._eventListener.OnTriggered -= this._eventListener_OnTriggered;
            SensorManager sensorManager = OzFeatureAndroidSensors.GetSensorManager();
            sensorManager.CancelTriggerSensor(this._eventListener, this._sensor);
        }
        #endregion

        #region Eventlisteners
        /// <summary>
        /// Eventlistener of the TriggerEvent. 
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Arguments.</param>
        private void _eventListener_OnTriggered(object sender, OzEventArgs<TriggerEvent> e)
        {
            // Null is passed because a trigger gives a TriggerEvent and not a SensorEvent.
            // Overrides of GetValueMessage must not read e here.
            string message = this.GetValueMessage(null);
            this.SendNotifications(message);
            SensorManager sensorManager = OzFeatureAndroidSensors.GetSensorManager();
            // Android trigger sensors are one-shot and disable themselves after firing. The
            // trigger is requested again to keep receiving events.
            sensorManager.RequestTriggerSensor(this._eventListener, this._sensor);
        }
        #endregion
    }
}
