/*
 * Carries one decoded Contact ID message, marked for data-contract serialization, with its fields
 * exposed both as separate properties and as a ContactIdAlarm copy. The properties have private
 * setters and are filled once by a constructor; AlarmReceiver uses the string constructor after
 * slicing the digit string. Two instances compare equal on account, message type, qualifier, event
 * code, partition and zone.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki.VoIP
{
  [DataContract(Name = "ContactIdNotificationEventArg", Namespace = "Ozeki.VoIP")]
  public class ContactIdNotificationEventArg : System.EventArgs
  {
    /// <summary>
    /// Holds the caller's list as given, in receive order.
    /// </summary>
    [DataMember]
    public List<AdemcoContactID_DTMF> DTMFDigits { get; private set; }

    [DataMember]
    public string AccountNumber { get; private set; }

    [DataMember]
    public ContactIdMessageType MessageType { get; private set; }

    [DataMember]
    public ContactIdEventQualifier EventQualifier { get; private set; }

    [DataMember]
    public string EventCode { get; private set; }

    [DataMember]
    public string EventName { get; private set; }

    [DataMember]
    public string PartitionNumber { get; private set; }

    [DataMember]
    public string ZoneNumber { get; private set; }

    [DataMember]
    public ContactIdAlarm Alarm { get; private set; }

    /// <summary>
    /// Takes already-typed values, and the Alarm copy gets the enum-typed members.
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
    /// Message type and qualifier are parsed and cast to their enums, so non-digit text throws
    /// FormatException. A number with no matching enum member is kept as an undeclared value rather
    /// than rejected. The Alarm copy receives the raw strings through its value members instead.
    /// </summary>
    public ContactIdNotificationEventArg(string accountNumber, string messageType, string eventQualifier, string eventCode, string eventName, string partitionNumber, string zoneNumber, List<AdemcoContactID_DTMF> digits)
    {
      DTMFDigits = digits;
      AccountNumber = accountNumber;
      MessageType = (ContactIdMessageType)int.Parse(messageType);
      EventQualifier = (ContactIdEventQualifier)int.Parse(eventQualifier);
      EventCode = eventCode;
      EventName = eventName;
      PartitionNumber = partitionNumber;
      ZoneNumber = zoneNumber;

      Alarm = new ContactIdAlarm();
      Alarm.AccountNumber = accountNumber;
      Alarm.MessageTypeValue = messageType;
      Alarm.EventQualifierValue = eventQualifier;
      Alarm.EventCode = eventCode;
      Alarm.PartitionNumber = partitionNumber;
      Alarm.ZoneNumber = zoneNumber;
    }

    public override string ToString()
    {
      // Space-separated, with the event code in parentheses right after the event name, for
      // example "Name(131)" between the qualifier and the partition.
      return AccountNumber + " " + MessageType.ToString() + " " + EventQualifier.ToString() + " " + EventName + "(" + EventCode + ") " + PartitionNumber + " " + ZoneNumber;
    }

    /// <summary>
    /// EventName, DTMFDigits and Alarm are not compared, so two messages with the same fields but
    /// different digit lists are equal.
    /// </summary>
    public override bool Equals(object obj)
    {
      ContactIdNotificationEventArg item = obj as ContactIdNotificationEventArg;
      if (item == null)
      {
        return false;
      }
      if (this.AccountNumber.Equals(item.AccountNumber))
      {
        if (this.MessageType.Equals(item.MessageType))
        {
          if (this.EventQualifier.Equals(item.EventQualifier) && this.EventCode.Equals(item.EventCode) && this.PartitionNumber.Equals(item.PartitionNumber) && this.ZoneNumber.Equals(item.ZoneNumber))
          {
            // equal
            return true;  
          }
        }
      }
      return false;
    }
  }
}
