using System.Runtime.Serialization;

namespace Ozeki.Droid
{
    /// <summary>
    /// Configuration base for basic sensors.
    /// </summary>
    [DataContract(Name = "OzConf_BaseSensorMessage", Namespace = "Ozeki")]
    public class OzConf_BaseSensorMessage : OzConf_C_Chat
    {
        /// <summary>
        /// Automatic message forwarding of the transaction's sensor measurement data.
        /// </summary>
        /// <value><c>true</c> if automatic message forwarding is on; otherwise, <c>false</c>.</value>
        [OzA_Form("AutoMessage", typeof(OzGPC_CheckBox),
                       Description="Send triggered notifications as messages.",
                       Popup="If you enable this option it will generate a lot of traffic.",
                       Label = "",
                       After = "Forward measurement notifications as messages",
                       GroupBox = "Message forwarding",
                       TabPage = "General",
                       LabelPosition = OzA.LabelPosition.AfterLabelBeforeControl)]
        [DataMember]
        public bool AutoMessage { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether real-time measurement data notifications are sent.
        /// </summary>
        /// <value><c>true</c> if real time measurement data; otherwise, <c>false</c>.</value>
        [OzA_Form("RealTimeMeasurementData", typeof(OzGPC_CheckBox),
				Description = "Send notifications with the real-time measurement data.",
				Popup = "If you enable this option it will generate a lot of traffic.",
				Label = "",
				After = "Send measurement real-time measurement data.",
				GroupBox = "Notifications",
				TabPage = "General",
				LabelPosition = OzA.LabelPosition.AfterLabelBeforeControl)]
        [DataMember]
        public bool RealTimeMeasurementData { get; set; }

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        public OzConf_BaseSensorMessage()
        {
            // Forwarding is off by default because every reading would become a message.
            AutoMessage = false;
            // An empty outgoing address means no fixed recipient is set by default.
            ToAddressOutgoing = "";
        }
    }
}
