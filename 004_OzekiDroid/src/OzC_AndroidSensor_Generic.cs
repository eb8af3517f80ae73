using System;
using System.Runtime.Serialization;
using Android.Hardware;

namespace Ozeki.Droid
{
    /// <summary>
    /// Android Generic sensor device configuration.
    /// </summary>
    [DataContract(Namespace = OzC_Android.BaseNamespace, Name = "OzBaseAndroidGenericSensor_Config")]
    [OzA_FormHeader(DescriptionLabel = "Configure the sensor device")]
    public class OzGenericAndroidSensor_Config : OzBaseAndroidSensor_Config
    {
        /// <summary>
        /// Gets the list identifier of the device.
        /// </summary>
        /// <value>The sensor list identifier.</value>
        [DataMember]
        public int SensorListID { get; set; }
    }

    /// <summary>
    /// Android Generic sensor. It provides a simple display for the values
    /// accessable from the virtual device.
    /// </summary>
    [OzA_NiceTypeName("Generic Sensor")]
    [OzA_Icon("generic_sensor.svg", Mini16x16 = "generic_sensor.svg")]
    [DataContract(Namespace = OzC_Android.BaseNamespace, Name = "OzC_AndroidSensor_Generic")]
    [OzA_FormHeader(DescriptionLabel = "Generic android sensor device which is not present in the standard android API, thus it is device-specific.")]
    [OzA_Description(
        "Generic android sensor device which is not present in the standard android API, thus it is device-specific.",
        Description100 = "Generic android sensor device which is not present in the standard android API, thus it is device-specific.")]
    public class OzC_AndroidSensor_Generic : OzC_AndroidSensor_SingleValue
    {
        #region Constructors
        /// <summary>
        /// Creates an instance of this class.
        /// </summary>
        public OzC_AndroidSensor_Generic()
        {
        }
        #endregion

        #region Public properties
        /// <summary>
        /// Gets the type of the sensor.
        /// </summary>
        /// <value>The type of the sensor.</value>
        public override OzAndroidSensorType SensorType
        {
            get
            {
                return OzAndroidSensorType.Unknown;
            }
        }

        /// <summary>
        /// Initializes the sensor device.
        /// </summary>
        public override void InitSensor()
        {
            // A sensor passed to the constructor is kept, and the list lookup runs only when none
            // was given.
            if (this._sensor == null)
            {
                var sensorManager = OzFeatureAndroidSensors.GetSensorManager();
                var list = sensorManager.GetSensorList(Android.Hardware.SensorType.All);
                // SensorListID is an index into the full sensor list returned by the sensor
                // manager. An index outside the list throws. If the list changes, a saved index
                // can select a different sensor.
                this._sensor = list[this.Identifier];
            }
            // The base initialization runs after _sensor is resolved, so it sees the looked-up
            // sensor.
            base.InitSensor();
        }

        /// <summary>
        /// Gets the unit of the value.
        /// </summary>
        /// <value>The unit.</value>
        public override string Unit
        {
            get
            {
                // The unit is empty because the meaning of a device-specific sensor's values is
                // not known here.
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the value as a string.
        /// </summary>
        /// <returns>The value string.</returns>
        /// <param name="e">Sensor event.</param>
        public override string GetValue(SensorEvent e)
        {
            int i = 0;
            string msg = string.Empty;
            foreach (float value in e.Values)
            {
                // Every element of Values is listed. For {1.5, 2} the result is "value 0: 1.5
                // \r\n<BR>value 1: 2 \r\n<BR>". An empty Values array gives an empty string.
                msg += "value " + i + ": " + value + " \r\n<BR>";
                ++i;
            }
            return msg;
        }

        /// <summary>
        /// Gets the identifier of the sensor.
        /// </summary>
        /// <value>The identifier.</value>
        public int Identifier
        {
            get
            {
                // This reads the config, so it depends on the config being the generic type set in
                // CreateDefaultConfig.
                return this.Config.SensorListID;
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Creates an instance of this class.
        /// </summary>
        /// <param name="sensor">Sensor.</param>
        public OzC_AndroidSensor_Generic(Sensor sensor)
        {
            this._sensor = sensor;
        }
        #endregion

        #region Protected methods
        /// <summary>
        /// Creates the default configuration of the device.
        /// </summary>
        protected override void CreateDefaultConfig()
        {
            // The generic config type is required. The Config getter casts to it and throws
            // InvalidCastException on any other type.
            this.Config = new OzGenericAndroidSensor_Config();
        }
        #endregion

        #region Public GPC properties
        /// <summary>
        /// Gets the Config property of the sensor.
        /// </summary>
        /// <value>The config.</value>
        [OzA_Form("Config", TabPage = "General")]
        public new OzGenericAndroidSensor_Config Config
        {
            get
            {
                return (OzGenericAndroidSensor_Config)base.Config;
            }
            set
            {
                base.Config = value;
            }
        }

        /// <summary>
        /// Gets the type string of the sensor.
        /// </summary>
        /// <value>The type string.</value>
        [OzA_Details_ControlTable(Name = "TypeString", Label = "Sensor type", Section = "Sensor Device", Type = typeof(OzGPC_Label))]
        public string TypeString
        {
            get
            {
                // This returns an empty string until a sensor is supplied or resolved in
                // InitSensor.
                if (this._sensor == null)
                {
                    return string.Empty;
                }
                return this._sensor.StringType;
            }
        }
        #endregion
    }
}
