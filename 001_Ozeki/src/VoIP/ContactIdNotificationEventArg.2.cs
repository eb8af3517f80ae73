/*
 * Holds one decoded Contact ID notification: account, message type, qualifier, event code and
 * name, partition, zone, and the DTMF digits it came from. Both constructors copy these values
 * into the properties and also build a ContactIdAlarm from the same fields. One constructor takes
 * ready enum values. The other parses decimal strings and hands the raw strings to the alarm.
 * Equality compares only the decoded fields, not the name, digits or alarm.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki.VoIP
{
    /// <summary>
    /// The fixed contract name and namespace keep the serialized form stable regardless of the CLR
    /// type name. The private setters on the DataMember properties are still filled by the data
    /// contract serializer during deserialization.
    /// </summary>
    [DataContract(Name = "ContactIdNotificationEventArg", Namespace = "Ozeki.VoIP")]
    public class ContactIdNotificationEventArg : EventArgs
    {
        /// <summary>
        /// The original digits
        /// that form the ContactID notification message.
        /// </summary>
        [DataMember]
        public List<AdemcoContactID_DTMF> DTMFDigits { get; private set; }

        /// <summary>
        /// 10000-999999999999 which
        /// identifies the Customer Account 
        /// Number with a City.
        /// </summary>
        [DataMember]
        public string AccountNumber { get; private set; }

        /// <summary>
        /// 18 = Alarm, 98 = Open/Close, 
        /// 3C = Restoral
        /// Newer Message types may be available:
        /// </summary>
        [DataMember]
        public ContactIdMessageType MessageType { get; private set; }

        /// <summary>
        /// 1 = New Alarm
        /// 3 = New Restoral 
        /// 6 = Previous Condition
        /// </summary>
        [DataMember]
        public ContactIdEventQualifier EventQualifier { get; private set; }

        /// <summary>
        /// Supported events
        /// </summary>
        /// 000-FFF.
        [DataMember]
        public string EventCode { get; private set; }

        /// <summary>
        /// The readable name for EventCode, supplied by the caller. It is copied neither into Alarm
        /// nor into the Equals comparison.
        /// </summary>
        [DataMember]
        public string EventName { get; private set; }

        /// <summary>
        /// 00-98 or FF+Digit
        /// (FF shall not be used
        /// unless more than 97
        /// partitions are
        /// required.)
        /// </summary>
        [DataMember]
        public string PartitionNumber { get; private set; }

        /// <summary>
        /// 000-999 or FF+Digit
        /// (The 3 digit maximum
        /// is required to allow
        /// addressable and
        /// hardwired zones to
        /// be configured.)
        /// </summary>
        [DataMember]
        public string ZoneNumber { get; private set; }

        /// <summary>
        /// Built in each constructor from the same account, type, qualifier, code, partition and
        /// zone values. It does not receive EventName or the DTMF digits.
        /// </summary>
        [DataMember]
        public ContactIdAlarm Alarm { get; private set; }

        /// <summary>
        /// Stores the list reference as given, without copying it, so later changes to that list
        /// show through DTMFDigits.
        /// </summary>
        public ContactIdNotificationEventArg(string accountNumber, ContactIdMessageType messageType, ContactIdEventQualifier eventQualifier, string eventCode, string eventName, string partitionNumber, string zoneNumber, List<AdemcoContactID_DTMF> digits)
        {
            DTMFDigits = digits;
            AccountNumber = accountNumber;
            MessageType = messageType;
            EventQualifier = eventQualifier;
            EventCode = eventCode;
            EventName = eventName;
            PartitionNumber = partitionNumber;
            ZoneNumber = zoneNumber;
            Alarm = new ContactIdAlarm();
            Alarm.AccountNumber = accountNumber;
            Alarm.MessageType = messageType;
            Alarm.EventQualifier = eventQualifier;
            Alarm.EventCode = eventCode;
            Alarm.PartitionNumber = partitionNumber;
            Alarm.ZoneNumber = zoneNumber;

        }

        /// <summary>
        /// String form of the constructor. Message type and qualifier arrive as text and are parsed
        /// to enums for the properties, while Alarm gets the original strings.
        /// </summary>
        public ContactIdNotificationEventArg(string accountNumber, string messageType, string eventQualifier, string eventCode, string eventName, string partitionNumber, string zoneNumber, List<AdemcoContactID_DTMF> digits)
        {
            DTMFDigits = digits;
            AccountNumber = accountNumber;
            // int.Parse accepts decimal digits only, so text with letters or an empty string
            // throws FormatException. The cast to the enum does not check that the number is a
            // defined member.
            MessageType = (ContactIdMessageType) int.Parse(messageType);
            EventQualifier = (ContactIdEventQualifier) int.Parse(eventQualifier);
            EventCode = eventCode;
            EventName = eventName;
            PartitionNumber = partitionNumber;
            ZoneNumber = zoneNumber;
            Alarm = new ContactIdAlarm();
            Alarm.AccountNumber = accountNumber;
            // The unparsed strings are passed to the alarm, not the enum values parsed just above.
            Alarm.MessageTypeValue = messageType;
            Alarm.EventQualifierValue = eventQualifier;
            Alarm.EventCode = eventCode;
            Alarm.PartitionNumber = partitionNumber;
            Alarm.ZoneNumber = zoneNumber;
        }

        public override string ToString()
        {
            // Produces account, type, qualifier, then name with the code in parentheses, then
            // partition and zone, all separated by spaces. An example is "1234 <type> <qualifier>
            // Burglary(130) 01 015".
            return AccountNumber + " " + MessageType+" "+EventQualifier+" "+EventName+"("+EventCode+") "+PartitionNumber+" "+ZoneNumber;
        }

        /// <summary>
        /// Two notifications are equal when account, message type, qualifier, event code, partition
        /// and zone all match. EventName, DTMFDigits and Alarm are ignored. A null AccountNumber,
        /// EventCode, PartitionNumber or ZoneNumber on this instance throws NullReferenceException.
        /// </summary>
        public override bool Equals(object obj)
        {
            // A null argument or another type makes the cast yield null, which gives false.
            var otherArg = obj as ContactIdNotificationEventArg;
            if (otherArg == null) return false;
            if (AccountNumber.Equals(otherArg.AccountNumber))
                if (MessageType.Equals(otherArg.MessageType))
                    if (EventQualifier.Equals(otherArg.EventQualifier) &&
                        EventCode.Equals(otherArg.EventCode) &&
                            PartitionNumber.Equals(otherArg.PartitionNumber)
                            && ZoneNumber.Equals(otherArg.ZoneNumber))
                        return true;

            return false;
        }
    }
}
