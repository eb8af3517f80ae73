/*
 * Builds session and per-channel media descriptions for the offer/answer exchange. On the offer
 * side, GenerateUnicastChannelOffer lists the codecs the codec manager has enabled, with their
 * fmtp values. For RTP/SAVP it also lists the crypto suites that are supported. On the answer
 * side, GenerateChannelAnswer checks the offered media type, then accepts or rejects each offered
 * channel. A channel is accepted only when a codec, the protocol and, for SRTP, a crypto suite can
 * all be agreed. The codec manager and crypto suite factory are set in either constructor and used
 * by every generate call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ozeki.Common;
using Ozeki.Network;

namespace Ozeki.Media
{
    public class MediaDescriptionFactory : IMediaDescriptionFactory
    {
        ICodecFactoryManager _codecManager;
        ISRTPCryptoSuiteFactory _cryptoSuiteFactory;
        DependencyContainer _container;

        public string SessionName { get; set; }

        /// <summary>
        /// Pulls both collaborators out of the dependency container; the container itself is also
        /// kept.
        /// </summary>
        public MediaDescriptionFactory(DependencyContainer container, string sessionName)
        {
            _container = container;
            _codecManager = container.Resolve<ICodecFactoryManager>();
            _cryptoSuiteFactory = container.Resolve<ISRTPCryptoSuiteFactory>();
            SessionName = sessionName;
        }

        public MediaDescriptionFactory(ICodecFactoryManager codecManager, ISRTPCryptoSuiteFactory cryptoSuiteFactory, string sessionName)
        {
            _codecManager = codecManager;
            _cryptoSuiteFactory = cryptoSuiteFactory;
            SessionName = sessionName;
        }

        public MediaDescription GenerateOffer(string connection, List<MediaChannelDescription> channelDescriptions, Origin origin, bool unicast)
        {
            if (unicast)
            {
                return GenerateUnicastOffer(connection, origin, channelDescriptions);
            }
            return GenerateMulticastOffer(connection, origin, channelDescriptions);
        }

        MediaDescription GenerateMulticastOffer(string connection, Origin origin, List<MediaChannelDescription> mediaStreams)
        {
            return null;
        }

        MediaDescription GenerateUnicastOffer(string connection, Origin origin, List<MediaChannelDescription> mediaStreams)
        {
            var mediaDescription = new MediaDescription(SessionName, origin, connection, mediaStreams);
            return mediaDescription;
        }

        /// <summary>
        /// Codecs without an fmtp string get no MediaFormats entry. mediaFormats is keyed by
        /// payload type, so Add throws if two enabled codecs with fmtp values share a payload type.
        /// </summary>
        public MediaChannelDescription GenerateUnicastChannelOffer(MediaType mediaType, int port, MediaProtocol protocol, CommunicationMode commMode)
        {
            IEnumerable<CodecDescription> codecDescrs = _codecManager.GetEnabledCodecs(mediaType);

            var mediaFormats = new Dictionary<int, string>();
            foreach (var descr in codecDescrs)
            {
                var fmtp = _codecManager.GetFmtpValue(descr.MediaType, descr);

                if (!string.IsNullOrEmpty(fmtp))
                {
                    mediaFormats.Add(descr.CodecPayloadType, fmtp);
                }
            }

            List<CryptoDescription> crypto = CreateOfferCryptoSuites(protocol);

            return new MediaChannelDescription(mediaType, port, protocol, commMode, codecDescrs, mediaFormats, crypto);
        }

        /// <summary>
        /// Tags count only the suites that were created and report IsSupported, so the numbering
        /// has no gaps. For example, with three preferred names where the second one is
        /// unsupported, the result carries tags 1 and 2. Any protocol other than RTP_SAVP gets an
        /// empty list.
        /// </summary>
        List<CryptoDescription> CreateOfferCryptoSuites(MediaProtocol protocol)
        {
            var availableCryptos = new List<CryptoDescription>();
            if (protocol != MediaProtocol.RTP_SAVP)
            {
                return availableCryptos;
            }

            var cryptoSuiteNames = _cryptoSuiteFactory.PreferredCryptoSuites.ToList();

            uint tag = 0;
            for (int i = 0; i < cryptoSuiteNames.Count; i++)
            {
                SRTPCryptoSuite suite = _cryptoSuiteFactory.CreateCryptoSuite(cryptoSuiteNames[i]);
                if (suite == null || !suite.IsSupported)
                {
                    continue;
                }
                tag++;
                var cryptoDescr = new CryptoDescription(tag, cryptoSuiteNames[i], suite);
                availableCryptos.Add(cryptoDescr);
            }
            return availableCryptos;
        }

        /// <summary>
        /// Builds the answer session from the offer's own channel list, under this factory's
        /// SessionName.
        /// </summary>
        public MediaDescription GenerateAnswer(string connection, Origin origin, MediaDescription offer, bool unicast)
        {
            return CreateLocalMediaDescription(connection, origin, offer.MediaChannels, unicast);
        }

        /// <summary>
        /// Media types the codec manager does not support are rejected outright. The unicast flag
        /// selects between the accept paths for supported types.
        /// </summary>
        public MediaChannelDescription GenerateChannelAnswer(MediaChannelDescription offer, CommunicationMode cm, int port, SRTPMode srtpMode, bool unicast, bool withRtcpAttributes)
        {
            MediaChannelDescription result;

            var supportedMediaTypes = _codecManager.SupportedMediaTypes;
            if (supportedMediaTypes.Contains(offer.MediaType))
            {
                if (unicast)
                {
                    result = AcceptMediaUnicastChannel(offer, cm, port, srtpMode);
                }
                else
                {
                    result = AcceptMediaBroadcastChannel(offer);
                }
            }
            else
            {
                result = RejectMediaChannel(offer);
            }
            // With RTCP attributes an offered rtcp-mux is accepted (RFC 5761 5.1.1).
            if (withRtcpAttributes && result != null && offer.Attributes.Any(a => a.Name == "rtcp-mux") && !result.Attributes.Any(a => a.Name == "rtcp-mux"))
                result.Attributes.Add(new SessionAttribute("rtcp-mux", null));
            return result;
        }

        public MediaDescription CreateLocalMediaDescription(string connection, Origin origin, List<MediaChannelDescription> mediaStreams, bool unicast)
        {
            var mediaDescription = new MediaDescription(SessionName, origin, connection, mediaStreams);
            return mediaDescription;
        }

        MediaChannelDescription AcceptMediaBroadcastChannel(MediaChannelDescription offer)
        {
            return null;
        }

        /// <summary>
        /// The answer copies the offer's media and protocol strings with port 0, which in SDP
        /// offer/answer marks the stream as rejected. The communication mode is derived from the
        /// offered one through AnswerUnicast.
        /// </summary>
        MediaChannelDescription RejectMediaChannel(MediaChannelDescription offer)
        {
            var answer = new MediaChannelDescription(offer.MediaTypeString, 0, offer.MediaProtocolString,
                                                     CommunicationModeHelper.AnswerUnicast(offer.CommunicationMode));
            return answer;
        }

        /// <summary>
        /// Rejection checks run in a fixed order: first at least one shared codec, then a protocol
        /// allowed by srtpMode, then, for RTP_SAVP only, at least one supported crypto.
        /// </summary>
        MediaChannelDescription AcceptMediaUnicastChannel(MediaChannelDescription offer, CommunicationMode commMode, int port, SRTPMode srtpMode)
        {
            List<OzTuple<int, ICodecFactory, string>> codecs = AnswerSupportedCodecs(offer);
            if (codecs.Count == 0)
            {
                return RejectMediaChannel(offer);
            }

            if (!MediaDescriptionHelper.CheckSupportedMediaProtocol(offer, srtpMode))
            {
                return RejectMediaChannel(offer);
            }

            var cryptos = new List<CryptoDescription>();
            if (offer.MediaProtocol == MediaProtocol.RTP_SAVP)
            {
                cryptos = AnswerSupportedCryptos(offer);
                if (cryptos.Count == 0)
                {
                    return RejectMediaChannel(offer);
                }
            }

            // Each codec keeps the payload type and fmtp string from the offer rather than the
            // local factory's own values, so the answer uses the remote side's numbering.
            var result = new MediaChannelDescription(offer.MediaTypeString, port, offer.MediaProtocolString, commMode);

            foreach (var codec in codecs)
            {
                int payloadType = codec.Item1;
                ICodecFactory codecFactory = codec.Item2;
                string fmtp = codec.Item3;

                CodecDescription codecDescr = codecFactory.CreateDescription();
                codecDescr.CodecPayloadType = payloadType;

                result.SupportedCodecs.Add(codecDescr);

                if (!string.IsNullOrEmpty(fmtp))
                {
                    result.MediaFormats.Add(payloadType, fmtp);
                }
            }

            if (cryptos.Count > 0)
            {
                //making sure only one cryptos in the offer
                result.AvailableCryptos.Add(cryptos[0]);
            }
            return result;
        }

        /// <summary>
        /// Offered codecs are deduplicated by name before the lookup, so only the first offered
        /// entry with a given name is tried against the enabled factories. The fmtp string is read
        /// from the offer for that entry's payload type.
        /// </summary>
        List<OzTuple<int, ICodecFactory, string>> AnswerSupportedCodecs(MediaChannelDescription offer)
        {
            var effectiveCodecs = new List<OzTuple<int, ICodecFactory, string>>();
            var filteredCodecs = FilterByCodecName(offer.SupportedCodecs);
            foreach (var codecInfo in filteredCodecs)
            {
                string sdpFmtp = MediaChannelDescriptionEx.GetFmtpString(offer, codecInfo.CodecPayloadType);

                ICodecFactory factory = _codecManager.GetEnabledCodecFactory(codecInfo);
                if (factory != null)
                {
                    effectiveCodecs.Add(new OzTuple<int, ICodecFactory, string>(codecInfo.CodecPayloadType, factory, sdpFmtp));
                }
            }
            return effectiveCodecs;
        }

        /// <summary>
        /// The answer keeps the tag from the offer for every crypto entry it accepts, and a suite
        /// object is created for each accepted entry. An offer without crypto entries yields an
        /// empty list, which makes AcceptMediaUnicastChannel reject an RTP_SAVP channel.
        /// </summary>
        List<CryptoDescription> AnswerSupportedCryptos(MediaChannelDescription offer)
        {
            var supportedCryptos = new List<CryptoDescription>();
            if (offer.AvailableCryptos.Count > 0)
            {
                foreach (var cryptoInfo in offer.AvailableCryptos)
                {
                    if (cryptoInfo.IsSupportedCryptoDescription())
                    {
                        var suite = _cryptoSuiteFactory.CreateCryptoSuite(cryptoInfo.CryptoSuiteString);

                        var cryptoSuite = new CryptoDescription(cryptoInfo.Tag, cryptoInfo.CryptoSuiteString, suite);
                        supportedCryptos.Add(cryptoSuite);
                    }
                }
            }
            return supportedCryptos;
        }

        /// <summary>
        /// Preserves the input order and keeps the first occurrence of each Name. Each new item is
        /// checked against the whole filtered list, so the cost grows with the square of the count.
        /// </summary>
        IEnumerable<CodecDescription> FilterByCodecName(List<CodecDescription> codecInfos)
        {
            var filtered = new List<CodecDescription>();
            foreach (CodecDescription codecInfo in codecInfos)
            {
                if (!filtered.Any(item => item.Name == codecInfo.Name))
                {
                    filtered.Add(codecInfo);
                }
            }
            return filtered;
        }
    }
}
