using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Represents a Contact-ID alarm message containing information about an event detected by an alarm system.
    /// </summary>
    [OzA_NiceTypeName("Contact Id alarm")]
    [OzA_Icon("RunJobs_top_menu.svg")]
    [OzA_Description("Provides the details for a contact ID alarm message")]
    [DataContract(Name = "ContactIdAlarm", Namespace = "Ozeki.VoIP")]
    [OzA_FormHeader(DescriptionTitle = "Contact ID alarm", DescriptionLabel = "Specify the parameters for the contact ID alarm message")]
    public class ContactIdAlarm
    {
        /// <summary>
        /// Shared by every OzA_Form attribute below so all alarm fields land in the same form group
        /// box.
        /// </summary>
        private const string groupBox = "Contact ID alarm";

        /// <summary>
        /// Returns string representation of the contact ID alarm. This string cintains the fields of the alarm, 
        /// and you can create a contact ID alarm from it calling the <see cref="ContactIdAlarm.FromValueString(string)"/> static method.
        /// The string format of this result looks the following: <b>accountNumber,messageType,eventQualifier,eventCode,partitionNumber,zoneNumber</b>
        /// </summary>
        /// <returns>String containing the alarm fields</returns>
        public string ToValueString()
        {
            // Fields are joined in a fixed order that FromValueString reads back by position, and
            // a null field becomes an empty part. The round trip holds only while no field
            // contains a comma. With account ADFF and event code 130, the string starts with
            // "ADFF," and has "130" as its fourth part.
            return
                AccountNumber + "," + MessageTypeValue + "," + EventQualifierValue + "," +
                EventCode + "," + PartitionNumber + "," + ZoneNumber;
        }

        /// <summary>
        /// Create a contact ID alarm instance from its string representation. The value string should originate from the <see cref="ContactIdAlarm.ToValueString()"/>
        /// method. Format of the value string: <b>accountNumber,messageType,eventQualifier,eventCode,partitionNumber,zoneNumber</b>
        /// </summary>
        /// <param name="s">String representation of the contact ID alarm</param>
        /// <returns>Contact ID alarm instance</returns>
        public static ContactIdAlarm FromValueString(string s)
        {
            // Null or empty input gives null instead of an exception.
            if (string.IsNullOrEmpty(s))
            {
                return null;
            }

            string[] sa = s.Split(new char[] { ',' });
            // Fewer than six parts gives null, and parts after the sixth are ignored. Empty parts
            // are kept, so "ADFF,18,,130,0,0" yields an empty EventQualifierValue, which the
            // getter later fills with the NewEvent default.
            if (sa.Length < 6)
            {
                return null;
            }

            ContactIdAlarm alarm = new ContactIdAlarm();
            try
            {
                // The reading order must match the order written by ToValueString.
                int pIdx = 0;
                alarm.AccountNumber = sa[pIdx++];
                alarm.MessageTypeValue = sa[pIdx++];
                alarm.EventQualifierValue = sa[pIdx++];
                alarm.EventCode = sa[pIdx++];
                alarm.PartitionNumber = sa[pIdx++];
                alarm.ZoneNumber = sa[pIdx++];
                return alarm;
            }
            catch 
            {
                return null;
            }
        }

        /// <summary>
        /// Returns string representation of the contact ID alarm. This string cintains the fields of the alarm, 
        /// </summary>
        /// <returns>String containing the alarm fields</returns>
        public override string ToString()
        {
            // Reading MessageType and EventQualifier here can write defaults into empty value
            // fields, and a non-numeric value makes int.Parse throw. ToString can therefore change
            // state or throw.
            return
                "Account: " + AccountNumber + ", " +
                "Type: " + MessageType.ToString() + ", " +
                "Event: " + EventQualifier.ToString() + ", " +
                "Code: " + EventCode + ", " +
                "Partition: " + PartitionNumber + ", " +
                "Zone: " + ZoneNumber;
        }

        /// <summary>
        /// 4 hex digits Account number as hexadecimal string
        /// </summary>
        [OzA_Form("AccountNumber",
            Label = "Account number",
            GroupBox = groupBox,
            Popup = "4 hex digits Account number as hexadecimal string. Example: ADFF",
            Description = "Please specify the parameters for the contact ID alarm message")]
        [OzA_List("AccountNumber", Label = "Account number")]
        [DataMember]
        public string AccountNumber { get; set; }

        /// <summary>
        /// his 2- digit sequence is used to identify the Contact ID message to the receiver.
        /// </summary>
        [OzA_Form(
            "MessageType",
            Label = "Message type",
            GroupBox = groupBox,
            Type = typeof(OzGPC_ComboBox_Enum<ContactIdMessageType>),
            Popup =
                "his 2- digit sequence is used to identify the Contact ID message to the receiver. It may be transmitted as either 18 (preferred) or 98 (optional). New receiver implementations shall accept either a 18 or a 98. Note that some older receivers may not accept 98.")]
        [OzA_List("MessageType", Label = "Message type")]
        public ContactIdMessageType MessageType {
            // Reading the property stores "18" (Preferred) into an empty MessageTypeValue, so a
            // getter call changes the serialized state.
            get
            {
                if (string.IsNullOrEmpty(MessageTypeValue))
                {
                    MessageTypeValue = ((int)ContactIdMessageType.Preferred).ToString();
                }

                // Any integer is cast, including ones with no named enum member. Non-numeric text
                // throws FormatException.
                return (ContactIdMessageType) int.Parse(MessageTypeValue);
            }

            set
            {
                // The enum is stored as its number in text, so a value of 18 becomes "18".
                this.MessageTypeValue = ((int)value).ToString();
            }
        }

        /// <summary>
        /// This string, not the enum property, is what gets serialized and written by
        /// ToValueString.
        /// </summary>
        [DataMember]
        public string MessageTypeValue { get; set; }

        /// <summary>
        /// Event qualifier. Types of alarm events: New Event, New Restore, Status report.
        /// </summary>
        [OzA_Form(
            "EventQualifier",
            Label = "Event qualifier",
            GroupBox = groupBox,
            Type = typeof(OzGPC_ComboBox_Enum<ContactIdEventQualifier>),
            Popup =
                "Types of alarm events: New Event, New Restore, Status report")]
        [OzA_List("EventQualifier", Label = "Event qualifier")]
        public ContactIdEventQualifier EventQualifier
        {
            get
            {
                // Same lazy default as MessageType, using NewEvent.
                if (string.IsNullOrEmpty(EventQualifierValue))
                {
                    EventQualifierValue = ((int)ContactIdEventQualifier.NewEvent).ToString();
                }

                return (ContactIdEventQualifier)int.Parse(EventQualifierValue);
            }

            set { EventQualifierValue = ((int) value).ToString(); }
        }

        /// <summary>
        /// Serialized backing text for EventQualifier.
        /// </summary>
        [DataMember]
        public string EventQualifierValue { get; set; }

        /// <summary>
        /// 3 hex digits Event code as hexadecimal string
        /// </summary>
        [OzA_Form(
            "EventCode",
            Label = "Event code",
            GroupBox = groupBox,
            Popup =
                "3 hex digits Event code as hexadecimal string, the type of the alarm (fire, burglar, etc.)")]
        [OzA_List("EventCode", Label = "Event code")]
        [DataMember]
        public string EventCode { get; set; }

        /// <summary>
        /// Returns the event's name based on its event code. For example if you provide "100" as an event number, the result will read as "Medical".
        /// </summary>
        [OzA_List("Event name", Label = "Event name")]
        public string EventName
        {
            get
            {
                // The lookup uses the raw text, so the code must match a table key exactly. A
                // missing code is looked up as an empty string; see GetEventName for unknown codes.
                return ContactIdEventNames.GetEventName(EventCode ?? string.Empty);
            }
        }

        /// <summary>
        /// Maximum hex 2 digits Group or Partition number as hexadecimal string. Use 0 to indicate that no specific group or partition information applies.
        /// </summary>
        [OzA_Form(
            "PartitionNumber",
            Label = "Partition number",
            GroupBox = groupBox,
            Popup =
                "Maximum hex 2 digits Group or Partition number as hexadecimal string. Use 0 to indicate that no specific group or partition information applies.")]
        [OzA_List("PartitionNumber", Label = "Partition number")]
        [DataMember]
        public string PartitionNumber { get; set; }

        /// <summary>
        /// Maximum 3 hex digits Zone number as hexadecimal string. Use 0 to indicate that no specific zone or user information applies
        /// </summary>
        [OzA_Form(
            "ZoneNumber",
            Label = "Zone number",
            GroupBox = groupBox,
            Popup =
                "Maximum 3 hex digits Zone number as hexadecimal string. Use 0 to indicate that no specific zone or user information applies")]
        [OzA_List("ZoneNumber", Label = "Zone number")]
        [DataMember]
        public string ZoneNumber { get; set; }
    }
}
