using System.Threading;
using Ozeki.VoIP;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The Contact ID receiver of 001 VoIP decodes an alarm message sent as DTMF tones.
    /// </summary>
    [Collection("Audio")]
    public class ContactIdTests
    {
        /// <summary>
        /// Plays the handshake, then feeds the message's tones (60 ms tone, 60 ms silence per
        /// digit) in 20 ms frames; gives the notification, or null after 3 s.
        /// </summary>
        static ContactIdNotificationEventArg Receive(string digits)
        {
            using (var receiver = new AlarmReceiver())
            {
                ContactIdNotificationEventArg received = null;
                var done = new ManualResetEventSlim();
                receiver.ReceivedNotification += (s, e) => { received = e; done.Set(); };
                receiver.Start();
                Thread.Sleep(1200);
                for (int i = 0; i < 20; i++)
                    receiver.GetAudioData((uint)(i * 160));

                foreach (char digit in digits)
                {
                    var tone = new DtmfGenerator(AdemcoContactIDDigitConverter.MapToDTMF(AdemcoContactIDDigitConverter.FromString(digit.ToString())));
                    for (int i = 0; i < 3; i++)
                        receiver.DataReceived(tone.Generate(20, 20));
                    for (int i = 0; i < 3; i++)
                        receiver.DataReceived(new byte[320]);
                }
                done.Wait(3000);
                receiver.Stop();
                return received;
            }
        }

        [Fact]
        public void AlarmMessageFromTonesIsDecoded()
        {
            // Account 1234, new event (1) 131 perimeter burglary, partition 01, zone 015,
            // checksum 8 (the digit values add up to 60).
            var alarm = Receive("1234181131010158");
            Assert.NotNull(alarm);
            Assert.Equal("1234", alarm.AccountNumber);
            Assert.Equal("131", alarm.EventCode);
            Assert.Equal("Perimeter", alarm.EventName);
            Assert.Equal("01", alarm.PartitionNumber);
            Assert.Equal("015", alarm.ZoneNumber);
        }

        [Fact]
        public void AlarmMessageWithBadChecksumIsNotReported()
        {
            Assert.Null(Receive("1234181131010159"));
        }
    }
}
