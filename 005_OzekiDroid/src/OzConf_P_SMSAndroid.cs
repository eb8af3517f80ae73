/*
 * Holds the serializable settings for one Android SMS protocol connection. It stores the SIM, the
 * phone number, direction flags and delivery report options, and exposes them to the form through
 * OzA_Form attributes. Delivery report support is read from OzFrameworkAndroid on each access, so
 * WaitForDeliveryReport can only hold true while the device allows reports. Construction picks a
 * SIM card and then derives SIMAddress from it.
 */
using System;

namespace Ozeki.Droid
{
    [System.Runtime.Serialization.DataContract(Name = "OzConf_P_SMSAndroid", Namespace = "Ozeki.Android")]
    [OzA_NiceTypeName("SMS Android Protocol Config")]
    public class OzConf_P_SMSAndroid : OzConf_P
    {
        /// <summary>
        /// Backing field for WaitForDeliveryReport; it is only ever set to true while
        /// OzFrameworkAndroid.IsDeliveryReportsEnabled() returns true at the moment of assignment.
        /// </summary>
        bool _waitForDeliveryReport;

        [System.Runtime.Serialization.DataMember()]
        [OzA_Form("CanLogAndroidComm", After = "Log Android sms events", Label = "", Type = typeof(OzGPC_CheckBox), GroupBox = "Log level", TabPage = "Advanced", Order = 1010, GroupBoxHidden = true)]
        public override bool CanLogCommunication { get; set; }

        /// <summary>
        /// Gets or sets a value that indicates the SIM card, if there are more than one SIM cards on the device.
        /// </summary>
        [System.Runtime.Serialization.DataMember()]
        [OzA_Form("SimCard", Description = "Select a sim card in your phone (if there is more) for this connection.", Label = "SIM Card", Type = typeof(OzGPC_Label), LabelPosition = OzA.LabelPosition.LeftTop, GroupBox = "Sim card", TabPage = "General")]
        public OzAndroidSIMCard Sim { get; set; }

        /// <summary>
        /// Gets or sets the phone number of this connection (used in the address of the OzMsg_QEventBase message). 
        /// </summary>                    
        [System.Runtime.Serialization.DataMember()]
        [OzA_Form("SIMAddress", Popup = "(Use international number format; e.g.: +44555123456)", Label = "SIM Phone number", Type = typeof(OzGPC_TextBox), LabelPosition = OzA.LabelPosition.LeftTop, GroupBox = "Sim card", TabPage = "General")]
        public string SIMAddress { get; set; }

        [System.Runtime.Serialization.DataMember()]
        [OzA_Form("UseForIncoming", After = "Use this connection for receiving messages", Label = "", Type = typeof(OzGPC_CheckBox), LabelPosition = OzA.LabelPosition.Right, GroupBox = "Incoming messages", TabPage = "Advanced", GroupBoxHidden = true)]
        public bool UseForIncoming { get; set; }

        [System.Runtime.Serialization.DataMember()]
        [OzA_Form("UseForSending", After = "Use this connection for sending messages", Label = "", Type = typeof(OzGPC_CheckBox), LabelPosition = OzA.LabelPosition.Right, GroupBox = "Outgoing messages", TabPage = "Advanced", GroupBoxHidden = true)]
        public bool UseForSending { get; set; }

        /// <summary>
        /// Has no DataMember, so it is not serialized; the text is rebuilt from the current device
        /// setting on every read.
        /// </summary>
        [OzA_Form("AndroidDeliveryReportsEnabled", Label = "", Type = typeof(OzGPC_Label), CSSStyle = "margin-top: 10px;", GroupBox = "Outgoing messages", TabPage = "Advanced", GroupBoxHidden = true)]
        public string AndroidDeliveryReportsEnabled
        {
            get
            {
                return "Delivery reports are " + (OzFrameworkAndroid.IsDeliveryReportsEnabled() ? "supported" : "not supported") + " by your device settings.";
            }
        }

        /// <summary>
        /// The form uses OzAndroidDeliveryCheckBox here, so the box is disabled whenever the setter
        /// would force the value to false anyway.
        /// </summary>
        [System.Runtime.Serialization.DataMember()]
        [OzA_Form("WaitForDeliveryReport", After = "Wait for delivery reports", Label = "", Type = typeof(OzAndroidDeliveryCheckBox), LabelPosition = OzA.LabelPosition.Right, GroupBox = "Outgoing messages", TabPage = "Advanced", GroupBoxHidden = true)]
        public bool WaitForDeliveryReport
        {
            get
            {
                return _waitForDeliveryReport;
            }
            set
            {
                // Any assignment, including one from the constructor or from deserializing a
                // stored true, becomes false when delivery reports are not enabled on the device.
                if (OzFrameworkAndroid.IsDeliveryReportsEnabled())
                {
                    _waitForDeliveryReport = value;
                }
                else
                {
                    _waitForDeliveryReport = false;
                }
            }
        }

        [System.Runtime.Serialization.DataMember()]
        [OzA_Form("DropMessagesAimedAtOwnPhoneNumber", After = "Do not send messages to my own phone number", Label = "", Type = typeof(OzGPC_CheckBox), LabelPosition = OzA.LabelPosition.Right, GroupBox = "Outgoing messages", TabPage = "Advanced", GroupBoxHidden = true)]
        public bool DropMessagesAimedAtOwnPhoneNumber { get; set; }


        /// <summary>
        /// Initializes a new instance of the OzConf_P_SMSAndroid class
        /// </summary>
        public OzConf_P_SMSAndroid()
            : this(OzAndroidSIMCardResolver.GetDefaultSimCard())
        {

        }

        /// <summary>
        /// Sim must be assigned before SIMAddress, because getSimAddress reads Sim to build the
        /// number.
        /// </summary>
        public OzConf_P_SMSAndroid(OzAndroidSIMCard simCard)
            : base()
        {
            this.UseForIncoming = true;
            this.UseForSending = true;
            // Goes through the guarded setter, so on a device without delivery report support the
            // default ends up false rather than true.
            this.WaitForDeliveryReport = true;
            this.DropMessagesAimedAtOwnPhoneNumber = false;
            this.Sim = simCard;
            // The address is derived once here; later changes to Sim do not update SIMAddress.
            this.SIMAddress = this.getSimAddress();
        }

        /// <summary>
        /// Returns "+0000000" when there is no SIM, its number is empty, or its number is exactly
        /// "Unknown"; otherwise it returns the number unchanged, e.g. "+44555123456" stays
        /// "+44555123456".
        /// </summary>
        private string getSimAddress()
        {
            if (Sim == null) return "+0000000";
            if (string.IsNullOrEmpty(Sim.PhoneNumber)) return "+0000000";
            if (Sim.PhoneNumber == "Unknown") return "+0000000";

            return Sim.PhoneNumber;
        }
    }
}
