// Stand-in for the phone's side (not an Android API): the SIM cards and the cellular radio. The radio
// sends each SMS part, then fires the part's sent and delivery pending intents (Activity.RESULT_OK,
// or RESULT_ERROR_GENERIC_FAILURE for a recipient that is not a phone number), and turns an SMS that
// arrives on a SIM into the SMS_RECEIVED broadcast.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Android.App;
using Android.Content;

namespace Android.Runtime
{
    public static class Radio
    {
        /// <summary>
        /// The phone's SIM slots.
        /// </summary>
        public static int SlotCount { get; set; } = 2;

        /// <summary>
        /// The SIM cards in the slots; a device option can change them.
        /// </summary>
        public static List<SimCard> SimCards { get; } = new List<SimCard>
        {
            new SimCard(0, 1, "+36201111111", "Operator One", "hu"),
            new SimCard(1, 2, "+36302222222", "Operator Two", "hu"),
        };

        static int _messageReference;

        /// <summary>
        /// Sends the parts of one SMS from the SIM of the subscription.
        /// </summary>
        internal static void Send(int subscriptionId, string to, IList<string> parts, IList<PendingIntent> sentIntents, IList<PendingIntent> deliveryIntents)
        {
            if (string.IsNullOrEmpty(to))
                throw new ArgumentException("Invalid destinationAddress");

            var sim = SimCards.FirstOrDefault(s => s.SubscriptionId == subscriptionId);
            var from = sim == null ? "no SIM" : "SIM" + (sim.SlotIndex + 1) + " (" + sim.Number + ")";
            bool accepted = sim != null && Regex.IsMatch(to, @"^\+?\d+$");
            for (int i = 0; i < parts.Count; i++)
            {
                var part = parts.Count > 1 ? $" part {i + 1}/{parts.Count}" : "";
                if (!accepted)
                {
                    Console.WriteLine($"Radio: SMS{part} from {from} to {to} failed: {parts[i]}");
                    fire(sentIntents?.ElementAtOrDefault(i), Result.FirstUser);
                    continue;
                }
                Console.WriteLine($"Radio: SMS{part} from {from} to {to} sent: {parts[i]}");
                fire(sentIntents?.ElementAtOrDefault(i), Result.Ok);
                Console.WriteLine($"Radio: SMS{part} to {to} delivered");
                fire(deliveryIntents?.ElementAtOrDefault(i), Result.Ok);
            }
        }

        /// <summary>
        /// Sends the pending intent's broadcast with the result code.
        /// </summary>
        static void fire(PendingIntent pendingIntent, Result code)
        {
            if (pendingIntent != null)
                pendingIntent.Send(code);
        }

        /// <summary>
        /// An SMS arrives on the SIM in the slot (1 or 2): the SMS_RECEIVED broadcast with its PDUs,
        /// their format and the SIM's subscription.
        /// </summary>
        public static void Receive(int slot, string from, string text)
        {
            var sim = SimCards.FirstOrDefault(s => s.SlotIndex == slot - 1)
                ?? throw new ArgumentException("No SIM card in slot " + slot);
            if (!Regex.IsMatch(from, @"^\+?\d+$"))
                throw new ArgumentException("Not a phone number: " + from);

            var pdus = new MemoryStream();
            foreach (var pdu in deliverPdus(from, text))
            {
                pdus.WriteByte((byte)(pdu.Length >> 8));
                pdus.WriteByte((byte)pdu.Length);
                pdus.Write(pdu, 0, pdu.Length);
            }
            var intent = new Intent("android.provider.Telephony.SMS_RECEIVED");
            intent.PutExtra("pdus", pdus.ToArray());
            intent.PutExtra("format", "3gpp");
            intent.PutExtra("subscription", sim.SubscriptionId);
            Console.WriteLine($"Radio: SMS from {from} arrived on SIM{slot} ({sim.Number}): {text}");
            DeviceHost.SendBroadcast(intent);
        }

        /// <summary>
        /// 3GPP SMS-DELIVER PDUs in UCS-2, 67 characters a part (with a concatenation header) when the
        /// text does not fit in one of 70.
        /// </summary>
        static IEnumerable<byte[]> deliverPdus(string from, string text)
        {
            var chunks = new List<string>();
            int size = text.Length <= 70 ? 70 : 67;
            for (int i = 0; i < text.Length || chunks.Count == 0; i += size)
                chunks.Add(text.Substring(i, Math.Min(size, text.Length - i)));
            var reference = (byte)++_messageReference;

            var digits = from.TrimStart('+');
            var time = DateTime.Now;
            for (int n = 0; n < chunks.Count; n++)
            {
                var pdu = new List<byte> { 0x00, (byte)(chunks.Count > 1 ? 0x44 : 0x04), (byte)digits.Length, (byte)(from.StartsWith("+") ? 0x91 : 0x81) };
                for (int d = 0; d < digits.Length; d += 2)
                    pdu.Add((byte)((digits[d] - '0') | ((d + 1 < digits.Length ? digits[d + 1] - '0' : 0x0F) << 4)));
                pdu.Add(0x00);
                pdu.Add(0x08);
                foreach (var value in new[] { time.Year % 100, time.Month, time.Day, time.Hour, time.Minute, time.Second, 0 })
                    pdu.Add((byte)((value % 10) << 4 | value / 10));
                var header = chunks.Count > 1 ? new byte[] { 0x05, 0x00, 0x03, reference, (byte)chunks.Count, (byte)(n + 1) } : new byte[0];
                var body = Encoding.BigEndianUnicode.GetBytes(chunks[n]);
                pdu.Add((byte)(header.Length + body.Length));
                pdu.AddRange(header);
                pdu.AddRange(body);
                yield return pdu.ToArray();
            }
        }
    }
}
