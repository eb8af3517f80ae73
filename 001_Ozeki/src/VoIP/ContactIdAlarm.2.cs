using System.Runtime.Serialization;

namespace Ozeki.VoIP
{
    /// <summary>
    /// This class contains the settings for all the parameters of a contact ID
    /// alarm message. The message is sent by a security panel when it needs to
    /// report an event.
    /// </summary>
    [DataContract(Name = "ContactIdAlarm", Namespace = "Ozeki.VoIP")]
    [OzA_Icon("RunJobs_top_menu.svg")]
    [OzA_NiceTypeName("Contact Id alarm")]
    [OzA_FormHeader(DescriptionTitle = "Contact ID alarm", DescriptionLabel = "Specify the parameters for the contact ID alarm message")]
    [OzA_Description("Provides the details for a contact ID alarm message")]
    public class ContactIdAlarm
    {
       /// <summary>
       /// A shared label that groups every form field of this class.
       /// </summary>
       const string groupBox = "Contact ID alarm";

        /// <summary>
        /// Account number of the sender is equipment.
        /// </summary>
        [DataMember]
        [OzA_Form("AccountNumber", Label = "Account number", GroupBox = groupBox,
        Popup = "4 hex digits Account number as hexadecimal string. Example: ADFF",
        Description = "Please specify the parameters for the contact ID alarm message")]
        [OzA_List("AccountNumber", Label = "Account number")]
        public string AccountNumber { get; set; }

        /// <summary>
        /// Optional message type, defaults to Preferred. It is not typically needed to change this value
        /// from default.
        /// </summary>
        [OzA_Form("MessageType", Label = "Message type", GroupBox = groupBox, Type = typeof(OzGPC_ComboBox_Enum<ContactIdMessageType>),
                     Popup = "his 2- digit sequence is used to identify the Contact ID message to the receiver." +
                             " It may be transmitted as either 18 (preferred) or 98 (optional)."+
                             " New receiver implementations shall accept either a 18 or a 98. Note that some older receivers may not accept 98.")]
        [OzA_List("MessageType", Label = "Message type")]
        public ContactIdMessageType MessageType 
        {
            get
            {
                // An unset value is stored as Preferred on first read, so the getter changes the
                // object, and a new alarm reports Preferred as its type.
                if (string.IsNullOrEmpty(MessageTypeValue))
                    MessageTypeValue = ((int)ContactIdMessageType.Preferred).ToString();
                // A stored value that is not numeric makes this getter throw FormatException.
                return (ContactIdMessageType) int.Parse(MessageTypeValue);
            }
            set
            {
                // The enum is kept as its numeric string because only the Value property is a
                // serialised data member.
                MessageTypeValue = ((int)value).ToString();
            }
        }

        /// <summary>
        /// Message type as string
        /// </summary>
        [DataMember]
        public string MessageTypeValue { get; set; }

        /// <summary>
        /// Contact ID alarms can have three qualifiers - the alarm may be 1) signalling an event that
        /// just occured, 2) the event is not occuring anymore, i.e. the error is restored automatically,
        /// or 3) a status report, i.e. the security panel is transmitting all error messages currently
        /// occuring as there are multiple errors (mostly used when communications between security panel
        /// and receiver is interrupted for a while).
        /// </summary>
        [OzA_Form("EventQualifier", Label = "Event qualifier", GroupBox = groupBox, Type = typeof(OzGPC_ComboBox_Enum<ContactIdEventQualifier>),
                Popup = "Types of alarm events: New Event, New Restore, Status report")]
        [OzA_List("EventQualifier", Label = "Event qualifier")]
        public ContactIdEventQualifier EventQualifier
        {
            get
            {
                // An unset qualifier is stored as NewEvent on first read.
                if (string.IsNullOrEmpty(EventQualifierValue))
                    EventQualifierValue = ((int)ContactIdEventQualifier.NewEvent).ToString();
                return (ContactIdEventQualifier)int.Parse(EventQualifierValue);
            }
            set
            {
                EventQualifierValue = ((int)value).ToString();
            }
        }

        /// <summary>
        /// Event qualifier as a string value.
        /// </summary>
        [DataMember]
        public string EventQualifierValue { get; set; }

        /// <summary>
        /// Event code - may contain up to 3 hex digits. Specifies the event that the sender is beginning
        /// or ending.
        /// </summary>
        [DataMember]
        [OzA_Form("EventCode", Label = "Event code", GroupBox = groupBox,
        Popup = "3 hex digits Event code as hexadecimal string, the type of the alarm (fire, burglar, etc.)")]
        [OzA_List("EventCode", Label = "Event code")]
        public string EventCode { get; set; }

        /// <summary>
        /// Textual event name - maps the human-readable event name to the CID code above.
        /// </summary>
        [OzA_List("Event name", Label = "Event name")]
        public string EventName { get { return ContactIdEventNames.GetEventName(this.EventCode); } }

        /// <summary>
        /// In multi-partition alarm panels, this indicates which partition this event originates from.
        /// </summary>
        [DataMember]
        [OzA_Form("PartitionNumber", Label = "Partition number", GroupBox = groupBox,
        Popup = "Maximum hex 2 digits Group or Partition number as hexadecimal string."+ 
                " Use 0 to indicate that no specific group or partition information applies.")]
        [OzA_List("PartitionNumber", Label = "Partition number")]
        public string PartitionNumber { get; set; }

        /// <summary>
        /// The zone (i.e. sensor) in the partition that the event originates from.
        /// </summary>
        [DataMember]
        [OzA_Form("ZoneNumber", Label = "Zone number", GroupBox = groupBox,
        Popup = "Maximum 3 hex digits Zone number as hexadecimal string."+
                " Use 0 to indicate that no specific zone or user information applies")]
        [OzA_List("ZoneNumber", Label = "Zone number")]
        public string ZoneNumber { get; set; }

        /// <summary>
        /// Provide a human-readable textual version of the alarm settings.
        /// </summary>
        /// <returns>a string representing the alarm</returns>
        public override string ToString()
        {
            return "Account: " + AccountNumber + ", " +
                   "Type: " + MessageType.ToString() + ", " +
                   "Event: " + EventQualifier.ToString() + ", " +
                   "Code: " + EventCode + ", " +
                   "Partition: " + PartitionNumber + ", " +
                   "Zone: " + ZoneNumber;
        }

        /// <summary>
        /// Provide the values as a comma-separated string to save them as function call parameters.
        /// </summary>
        /// <returns>a comma-separated string representing the alarm</returns>
        public string ToValueString()
        {
            // The field order here must match what FromValueString reads; a value that contains a
            // comma would shift every field after it.
            return AccountNumber + "," +
                   MessageTypeValue + "," +
                   EventQualifierValue + "," +
                   EventCode + "," +
                   PartitionNumber + "," +
                   ZoneNumber;
        }

        /// <summary>
        /// Creates a ContactIdAlarm object from a comma-separated string representation
        /// </summary>
        /// <param name="s">the string containing the comma-separated string</param>
        /// <returns>a ContactIdAlarm object or null of the string could not be parsed</returns>
        public static ContactIdAlarm FromValueString(string s)
        {
            if (string.IsNullOrEmpty(s))
                return null;
            
            string[] splitvalues = s.Split(new[] {','});
            // Extra trailing fields are ignored; fewer than six give null.
            if (splitvalues.Length < 6)
                return null;

            ContactIdAlarm result = new ContactIdAlarm();
            try
            {
                int position = 0;
                result.AccountNumber = splitvalues[position++];
                // The type and qualifier strings are stored unchecked, so bad values surface only
                // when the enum getters parse them.
                result.MessageTypeValue = splitvalues[position++];
                result.EventQualifierValue = splitvalues[position++];
                result.EventCode = splitvalues[position++];
                result.PartitionNumber = splitvalues[position++];
                result.ZoneNumber = splitvalues[position++];
                return result;
            }
            catch
            {
                return null;
            }
        }
    }
}
