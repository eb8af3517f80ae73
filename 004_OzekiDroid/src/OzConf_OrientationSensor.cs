/*
 * Holds the persisted settings for the orientation sensor connection: an acceleration threshold
 * and two intervals, one for acceleration and one for orientation. It is a data contract derived
 * from OzConf_C_Chat, so the three doubles are serialized together with the base settings. Each
 * property also carries form metadata that shows it on the General tab, in the Sensor
 * configuration group, as a double number picker with the same init parameters. The popups
 * describe both intervals as seconds.
 */
using System.Runtime.Serialization;

namespace Ozeki.Droid
{
    /// <summary>
    /// Configuration for the Orientation sensor.
    /// </summary>
    [DataContract(Namespace = "Ozeki.Android", Name = "OzConf_OrientationSensor")]
    public class OzConf_OrientationSensor : OzConf_C_Chat
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public OzConf_OrientationSensor()
            : base()
        {
            // Defaults apply only to instances built through this constructor; the
            // DataContractSerializer does not run constructors when it deserializes, so a stored
            // configuration keeps its saved values.
            this.ThresholdAccel = 1;
            // The acceleration interval starts at 2 seconds.
            this.IntervalAccel = 2;
            // The orientation interval also starts at 2 seconds.
            this.IntervalOrientation = 2;
        }

        /// <summary>
        /// Threshold of acceleration.
        /// </summary>
        [DataMember]
        [OzA_Form(nameof(ThresholdAccel),
            Label = "Acceleration threshold",
            GroupBox = "Sensor configuration",
            TabPage = "General",
            Description = "Set the threshold of acceleration.",
            Popup = "Above this value the sensor will alert you of the movement of the device. Small threshold detects smooth movement.",
            Type = typeof(OzGPC_NumberPickerDouble),
            InitParameters = new object[] { 0, 0.1, 255d })]
        public double ThresholdAccel { get; set; }

        /// <summary>
        /// Refresh interval of acceleration.
        /// </summary>
        [DataMember]
        [OzA_Form(nameof(IntervalAccel),
            Label = "Acceleration interval",
            GroupBox = "Sensor configuration",
            TabPage = "General",
            Description = "Set the minimum interval for device movement detection.",
            Popup = "Time in seconds.",
            Type = typeof(OzGPC_NumberPickerDouble),
            InitParameters = new object[] { 0, 0.1, 255d })]
        public double IntervalAccel { get; set; }

        /// <summary>
        /// Refresh interval of orientation.
        /// </summary>
        [DataMember]
        [OzA_Form(nameof(IntervalOrientation),
            Label = "Orientation interval",
            GroupBox = "Sensor configuration",
            TabPage = "General",
            Description = "Refresh rate of device orientation values.",
            Popup = "Time in seconds",
            Type = typeof(OzGPC_NumberPickerDouble),
            InitParameters = new object[] { 0, 0.1, 255d })]
        public double IntervalOrientation { get; set; }
    }
}
