/*
 * Checks SDP handling at three levels: the SDPParserEx text parser, the factory that turns a
 * parsed message into a MediaDescription and back, and the negotiator that builds answers and
 * offers. MediaContainer builds a fresh dependency container for each test, with its own UDP
 * factory and codec manager. The final theory runs a full offer and answer between two media
 * sessions, with plain RTP and with SRTP. It sends ten 20 ms frames of a 1000 Hz tone and checks
 * that the callee receives raw audio that still carries the tone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Ozeki.Common;
using Ozeki.Media;
using Ozeki.Network;
using Ozeki.VoIP;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The SDP jobs of 001 Media: parsing and writing SDP, the SDP factory, offer/answer with codec
    /// intersection and hold, and a media session pair exchanging audio over RTP on 127.0.0.1.
    /// </summary>
    public class SdpTests
    {
        /// <summary>
        /// One audio line offering G729, PCMA and telephone-event, marked sendonly. Later tests
        /// rely on these values: payload type 8 for PCMA, and sendonly, which must turn into a
        /// receive-only answer.
        /// </summary>
        const string Offer =
            "v=0\r\n" +
            "o=alice 2890844526 2890844527 IN IP4 127.0.0.1\r\n" +
            "s=call\r\n" +
            "c=IN IP4 127.0.0.1\r\n" +
            "t=0 0\r\n" +
            "m=audio 49170 RTP/AVP 18 8 101\r\n" +
            "a=rtpmap:18 G729/8000\r\n" +
            "a=rtpmap:8 PCMA/8000\r\n" +
            "a=rtpmap:101 telephone-event/8000\r\n" +
            "a=sendonly\r\n";

        /// <summary>
        /// The media objects as the library's dependency graph registers them, with the library's
        /// codec manager and an exclusive UDP factory on 127.0.0.1.
        /// </summary>
        static DependencyContainer MediaContainer()
        {
            // Each registration is a lambda that receives the container c, so factories built
            // later resolve their own dependencies from this same container.
            var c = new DependencyContainer();
            var transports = new TransportFactoryContainer();
            transports.TryAddFactory(new UDPRealTransportFactory("127.0.0.1", 27500, 27999), TransportShareMode.Exclusive);
            c.AddDependency<ITransportFactoryContainer>(() => transports);
            c.AddDependency<NatTransportContainer>(() => new NatTransportContainer(c));
            // INatTransportFactory is served by resolving the NatTransportContainer registration.
            c.AddDependency<INatTransportFactory>(c.Resolve<NatTransportContainer>);
            c.AddDependency<NatRequestSenderFactory>(() => new NatRequestSenderFactory(c));
            c.AddDependency<TraversalMethodFactory>(() => new TraversalMethodFactory(c));
            c.AddDependency<INatManager>(() => new NatManager(c));
            c.AddDependency<IMediaChannelFactory>(() => new MediaChannelFactory(transports));
            c.AddDependency<ICodecFactoryManager>(() => new CodecFactoryManager());
            c.AddDependency<ISRTPCryptoSuiteFactory>(() => new SRTPCryptoSuiteFactory());
            c.AddDependency<ISDPCodecDescriptionFactory>(() => new CodecDescriptionFactory(c));
            c.AddDependency<IMediaDescriptionFactory>(() => new MediaDescriptionFactory(c, "test"));
            c.AddDependency<IMediaChannelInfoFactory>(() => new MediaChannelInfoFactory(c));
            c.AddDependency<ISDPFactory>(() => new SDPFactory(c));
            return c;
        }

        [Fact]
        public void SdpIsParsedAndWrittenBack()
        {
            // Parses the Offer text.
            SDPMessage sdp = new SDPParserEx().Parse(Offer);
            Assert.Equal("alice", sdp.Origin.Username);
            // The session version is the second number on the o= line, 2890844527, not the first.
            Assert.Equal(2890844527UL, sdp.Origin.SessionVersion);
            var media = sdp.MediaDescriptions.Single();
            Assert.Equal(49170u, media.Media.Port);
            Assert.Equal(new[] { "18", "8", "101" }, media.Media.Fmt);

            string written = sdp.ToString();
            Assert.Contains("m=audio 49170 RTP/AVP 18 8 101\r\n", written);
            Assert.Contains("a=rtpmap:8 PCMA/8000\r\n", written);
            // Writing, parsing and writing again must give identical text.
            Assert.Equal(written, new SDPParserEx().Parse(written).ToString());
        }

        [Fact]
        public void ParserRepairsAnOriginWithSpacesAndAMediaLineWithoutFormats()
        {
            // The origin's username contains a space, and the media line has port 0 and no
            // formats.
            SDPMessage sdp = new SDPParserEx().Parse(
                "v=0\r\no=Alice Smith 1 2 IN IP4 127.0.0.1\r\ns=call\r\nt=0 0\r\nm=audio 0 RTP/AVP\r\n");
            // The space in the username is replaced by a hyphen, which keeps the remaining origin
            // fields in their places: version 2, address 127.0.0.1.
            Assert.Equal("Alice-Smith", sdp.Origin.Username);
            Assert.Equal(2UL, sdp.Origin.SessionVersion);
            Assert.Equal("127.0.0.1", sdp.Origin.Address);
            var media = sdp.MediaDescriptions.Single().Media;
            Assert.Equal(0u, media.Port);
            // The m= line without formats parses to port 0 and an empty Fmt list instead of
            // failing.
            Assert.Empty(media.Fmt);
        }

        [Fact]
        public void SdpFactoryMakesTheMediaDescriptionAndBack()
        {
            var c = MediaContainer();
            var factory = c.Resolve<ISDPFactory>();
            MediaDescription description = factory.CreateMediaDescription(new SDPParserEx().Parse(Offer));

            var channel = description.MediaChannels.Single();
            Assert.Equal(MediaType.Audio, channel.MediaType);
            // a=sendonly becomes CommunicationMode.SendOnly on the single audio channel.
            Assert.Equal(CommunicationMode.SendOnly, channel.CommunicationMode);
            Assert.Equal("127.0.0.1", description.GetChannelRemoteAddress(channel));
            // PCMA keeps payload type 8 from its rtpmap line.
            Assert.Contains(channel.SupportedCodecs, codec => codec.Name == "PCMA" && codec.CodecPayloadType == 8);

            // Turning the description back into SDP must keep the port and the sendonly attribute.
            string written = factory.CreateSDPMessage(description).ToString();
            Assert.Contains("m=audio 49170 RTP/AVP", written);
            Assert.Contains("a=sendonly", written);
        }

        [Fact]
        public void AnswerKeepsTheSharedCodecsAndMirrorsHold()
        {
            var c = MediaContainer();
            var offer = c.Resolve<ISDPFactory>().CreateMediaDescription(new SDPParserEx().Parse(Offer)).MediaChannels.Single();
            var negotiator = c.Resolve<IMediaDescriptionFactory>();

            // AnswerUnicast turns the offer's SendOnly into ReceiveOnly, as the next assertion
            // expects.
            var mode = CommunicationModeHelper.AnswerUnicast(offer.CommunicationMode);
            var answer = negotiator.GenerateChannelAnswer(offer, mode, 5000, SRTPMode.None);
            Assert.Equal(CommunicationMode.ReceiveOnly, answer.CommunicationMode);
            Assert.Equal(5000, answer.Port);
            // G729 is dropped from the answer, which keeps PCMA and telephone-event in the offer's
            // order.
            Assert.Equal(new[] { "PCMA", "telephone-event" }, answer.SupportedCodecs.Select(codec => codec.Name));

            // An RTP/SAVP audio offer on port 5002, used to check SRTP negotiation.
            var secure = negotiator.GenerateUnicastChannelOffer(MediaType.Audio, 5002, MediaProtocol.RTP_SAVP, CommunicationMode.SendReceive);
            // Without SRTP, the answer to a secure offer has port 0, which rejects the stream.
            Assert.Equal(0, negotiator.GenerateChannelAnswer(secure, CommunicationMode.SendReceive, 5000, SRTPMode.None).Port);
            // With SRTP forced, the answer carries exactly one crypto suite,
            // AES_CM_128_HMAC_SHA1_80.
            Assert.Equal("AES_CM_128_HMAC_SHA1_80", negotiator.GenerateChannelAnswer(secure, CommunicationMode.SendReceive, 5000, SRTPMode.Force).AvailableCryptos.Single().CryptoSuiteString);

            // LocalHold returns SendOnly when the remote side is SendReceive, and Inactive when
            // the remote side is already SendOnly.
            Assert.Equal(CommunicationMode.SendOnly, CommunicationModeHelper.LocalHold(CommunicationMode.SendReceive, CommunicationMode.SendReceive));
            Assert.Equal(CommunicationMode.Inactive, CommunicationModeHelper.LocalHold(CommunicationMode.SendReceive, CommunicationMode.SendOnly));
        }

        [Theory]
        [InlineData(SRTPMode.None)]
        [InlineData(SRTPMode.Force)]
        public void MediaSessionsExchangeAudioOverRtp(SRTPMode srtpMode)
        {
            var c = MediaContainer();
            var factory = new MediaSessionFactory(c);
            IMediaSession caller = factory.CreateMediaSession(srtpMode);
            IMediaSession callee = factory.CreateMediaSession(srtpMode);
            var noNat = new NatConfiguration(NatTraversalMethod.None);
            // The media protocol follows the SRTP mode: RTP/AVP for None, RTP/SAVP for Force.
            var protocol = srtpMode == SRTPMode.None ? MediaProtocol.RTP_AVP : MediaProtocol.RTP_SAVP;

            // The offer and the answer each go through SDP text and back through the parser, as
            // they would over the wire, before the other session sees them.
            caller.LocalOffer("127.0.0.1", new[] { MediaType.Audio }, protocol, noNat);
            string offer = c.Resolve<ISDPFactory>().CreateSDPMessage(caller.LocalMediaDescription).ToString();
            callee.RemoteOfferReceived(c.Resolve<ISDPFactory>().CreateMediaDescription(new SDPParserEx().Parse(offer)), "127.0.0.1", noNat);
            string answer = c.Resolve<ISDPFactory>().CreateSDPMessage(callee.LocalMediaDescription).ToString();
            caller.RemoteAnswerReceived(c.Resolve<ISDPFactory>().CreateMediaDescription(new SDPParserEx().Parse(answer)));

            // The list is locked because the callee raises MediaDataReceived on its own thread.
            var received = new List<AudioData>();
            var five = new ManualResetEventSlim();
            callee.MediaDataReceived += (s, e) =>
            {
                lock (received)
                {
                    received.Add((AudioData)e.MediaData);
                    // The event is set when the fifth frame arrives, since received[4] is examined
                    // below.
                    if (received.Count == 5)
                        five.Set();
                }
            };
            // A 1000 Hz generator. Each Generate(20) gives 20 ms of audio, and the loop sends ten
            // frames paced 20 ms apart.
            var generator = new FrequencyGenerator(1000);
            for (int i = 0; i < 10; i++)
            {
                caller.GetMediaChannel(MediaType.Audio).SendMediaData(new AudioData(new AudioFormat(), generator.Generate(20).ToByteArray(), 0));
                Thread.Sleep(20);
            }
            // The channels are closed before the assertion, so they close even when fewer than
            // five frames arrived in the 5 seconds.
            bool arrived = five.Wait(5000);

            caller.CloseMediaChannels();
            callee.CloseMediaChannels();
            Assert.True(arrived);
            lock (received)
            {
                Assert.All(received, d => Assert.Equal(AudioType.Raw, d.Format.AudioCodecType));
                // The Goertzel magnitude at 1000 Hz, for an 8000 Hz sample rate, must exceed 0.1
                // on the fifth frame, which shows the tone survived the trip.
                Assert.True(FrequencyAnalizator.GoertzelMag(1000, 8000, received[4].Data) > 0.1);
            }
        }
    }
}
