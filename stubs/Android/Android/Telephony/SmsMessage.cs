// Stand-in for the Android API: Android.Telephony.SmsMessage, one received SMS PDU (3GPP
// SMS-DELIVER or SMS-STATUS-REPORT; the phone's network sends text as UCS-2).
using System;
using System.Text;

namespace Android.Telephony
{
    public class SmsMessage : Java.Lang.Object
    {
        SmsMessage(string originatingAddress, string messageBody, bool isStatusReportMessage)
        {
            OriginatingAddress = originatingAddress;
            MessageBody = messageBody;
            IsStatusReportMessage = isStatusReportMessage;
        }

        public string OriginatingAddress { get; }

        public string MessageBody { get; }

        public bool IsStatusReportMessage { get; }

        /// <summary>
        /// Reads the PDU: service centre address, first octet, sender, protocol id, coding scheme,
        /// time stamp and user data (after its header, if the first octet says there is one).
        /// </summary>
        public static SmsMessage CreateFromPdu(byte[] pdu, string format)
        {
            int i = 1 + pdu[0];
            int firstOctet = pdu[i++];
            if ((firstOctet & 0x03) == 0x02)
                return new SmsMessage(null, null, true);

            int digits = pdu[i++];
            int type = pdu[i++];
            var address = new StringBuilder(type == 0x91 ? "+" : "");
            for (int d = 0; d < digits; d++)
                address.Append((char)('0' + ((d % 2 == 0 ? pdu[i + d / 2] : pdu[i + d / 2] >> 4) & 0x0F)));
            i += (digits + 1) / 2;

            i++;
            int coding = pdu[i++];
            i += 7;
            int length = pdu[i++];
            int start = i;
            if ((firstOctet & 0x40) != 0)
                i += 1 + pdu[i];
            if (coding != 0x08)
                throw new NotSupportedException("Only UCS-2 user data is read");
            var body = Encoding.BigEndianUnicode.GetString(pdu, i, length - (i - start));
            return new SmsMessage(address.ToString(), body, false);
        }
    }
}
