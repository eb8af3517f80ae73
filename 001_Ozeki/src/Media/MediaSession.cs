/*
 * Drives the media side of offer/answer negotiation for one session. It keeps one media channel
 * per MediaType and builds LocalMediaDescription either from a remote offer (answering) or from a
 * local request (offering). It connects channels to the remote endpoints, applies RTCP details and
 * the matching SRTP crypto pair, and then rebuilds each channel's codec strategy from both
 * descriptions. Channel data and timeout events are re-raised with the session as sender. Remote
 * offer, remote answer, accepted-channel and hold updates take _sync, while LocalOffer and
 * LocalModify do not. Hold, unhold, accepted-channel updates and the CanSend/CanReceive checks
 * need LocalMediaDescription, so an offer or answer must come first.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Ozeki.Common;
using Ozeki.Network;

namespace Ozeki.Media
{

    public class MediaSession: IMediaSession
    {
        IMediaChannelInfoFactory _mediaChannelInfoFactory;
        IMediaDescriptionFactory _mediaDescriptionFactory;
        ICodecFactoryManager _codecFactoryManager;

        /// <summary>
        /// Keyed by media type, so a session holds at most one channel per type. TryAdd leaves an
        /// existing entry for a type in place.
        /// </summary>
        ConcurrentDictionary<MediaType, IMediaChannel> _mediaChannels;

        /// <summary>
        /// Set by RemoteOfferReceived and LocalOffer and passed to the channel factory when new
        /// channels are created.
        /// </summary>
        string _localAddress;
        SRTPMode _srtpMode;
        object _sync;
        LocalOrigin _origin;


        internal IMediaChannel AudioChannel
        {
            get
            {
                IMediaChannel temp;
                _mediaChannels.TryGetValue(MediaType.Audio, out temp);
                return temp;
            }
        }

        public MediaDescription LocalMediaDescription { get; private set; }
        public MediaDescription RemoteMediaDescription { get; set; }

        public IMediaStrategy MediaStrategy { get; private set; }
        /// <summary>
        /// Set from 0 to 1 by CloseMediaChannels through Interlocked.Exchange, so closing runs only
        /// once even across threads.
        /// </summary>
        int closed;
        public event EventHandler<MediaDataReceivedEventArgs> MediaDataReceived;
        public event EventHandler<MediaDataTimedOutEventArgs> MediaDataTimedOut;

        public event EventHandler<MediaChannelCreatedEventArgs> MediaChannelCreated;
        public event EventHandler<MediaDescriptionChangeEventArgs> MediaDescriptionChanged;

        public MediaSession(string sessionId, ulong sessionVersion,
            SRTPMode srtpMode,
            IMediaChannelInfoFactory mediaChannelInfoFactory,
            IMediaDescriptionFactory mediaNegotiator, ICodecFactoryManager codecs)
        {
            _mediaChannelInfoFactory = mediaChannelInfoFactory;
            _mediaDescriptionFactory = mediaNegotiator;
            _codecFactoryManager = codecs;

            // The origin starts with "-" as username, the given session id and version, and an IP4
            // address type. Its address is filled in later through Update.
            this._origin = new LocalOrigin("-", sessionId, sessionVersion, Ozeki.Common.AddressType.IP4);

            this._srtpMode = srtpMode;
            this._sync = new object();
            this._mediaChannels = new ConcurrentDictionary<MediaType, IMediaChannel>();
            this.MediaStrategy = new MediaStrategy();
        }
        public bool CanSendMedia(MediaType mediaType)
        {
            // Throws if no local description exists yet. Returns false when the local description
            // has no channel of this type.
            var channel = LocalMediaDescription.GetChannelDescription(mediaType);
            if (channel == null)
                return false;
            return channel.CanSendMedia();
        }
        public bool CanReceiveMedia(MediaType mediaType)
        {
            var channel = LocalMediaDescription.GetChannelDescription(mediaType);
            if (channel == null)
                return false;
            return channel.CanReceiveMedia();
        }
		/// <summary>
		/// Returns an empty list before any remote description arrives. Otherwise it returns a new
		/// list of the remote channel types in order, duplicates included.
		/// </summary>
		public IEnumerable<MediaType> GetRemoteMediaTypes() {
			if (RemoteMediaDescription == null) {
				return new List<MediaType>();
			}
			return RemoteMediaDescription.MediaChannels.Select(e => e.MediaType).ToList();
		}

        public IMediaChannel GetMediaChannel(MediaType mediaType)
        {
            IMediaChannel result;
            this._mediaChannels.TryGetValue(mediaType, out result);
            return result;
        }

        /// <summary>
        /// Handlers are attached before the channel is stored, so events raised right after
        /// registration still reach the session.
        /// </summary>
        void AddMediaChannel(MediaType mediaType, IMediaChannel mediaChannel)
        {
            mediaChannel.MediaDataReceived += MediaChannel_MediaDataReceived;
            mediaChannel.MediaDataTimedOut += MediaChannel_MediaDataTimedOut;
            _mediaChannels.TryAdd(mediaType, mediaChannel);
        }

        void RemoveMediaChannel(MediaType mediaType)
        {
            IMediaChannel removedChannel;
            if (_mediaChannels.TryRemove(mediaType, out removedChannel))
            {
                removedChannel.Close();
            }
        }

        /// <summary>
        /// Reuses an existing channel of the offered type and returns its current remote endpoint
        /// without creating anything. Otherwise it creates a channel and answer description through
        /// the factory, registers it, applies RTCP details from the offer, connects, and sets
        /// crypto.
        /// </summary>
        MediaChannelInfo CreateNewAnswerChannel(MediaChannelDescription channelOffer, INatConfiguration natConfig, string remoteAddress)
        {
            IMediaChannel channel = this.GetMediaChannel(channelOffer.MediaType);
            if (channel != null)
            {
                return new MediaChannelInfo(channel.RemoteAddress, channel.RemotePort, channel);
            }
            var communicationMode = CommunicationModeHelper.AnswerUnicast(channelOffer.CommunicationMode);
            var channelInfo = _mediaChannelInfoFactory.CreateNewChannelAnswer(_localAddress,
                channelOffer, natConfig, communicationMode, _srtpMode);

            AddMediaChannel(channelInfo.MediaChannel.MediaType, channelInfo.MediaChannel);

            RtcpInfo rtcpInfo = RtcpInfo.Parse(channelOffer.Attributes);
            channelInfo.MediaChannel.SetRtcpInfo(rtcpInfo);

            // Port 0 in either the offer or the generated answer marks a rejected stream, so no
            // connection is made.
            if (channelInfo.MediaChannelDescription.Port != 0 && channelOffer.Port != 0)
            {
                channelInfo.MediaChannel.ConnectToRemoteHost(remoteAddress, channelOffer.Port, channelInfo.MediaChannelDescription);
            }
            var answerChannel = channelInfo.MediaChannelDescription;
            var cryptos = GetCryptoDescriptions(channelOffer, answerChannel);
            if (cryptos != null)
            {
                // Crypto pairs are returned as (offer, answer). In both call sites, the first
                // argument passed to SetCryptoParameters is the crypto this side produced: here
                // the answer, and in RemoteAnswerReceived the offer.
                channelInfo.MediaChannel.SetCryptoParameters(cryptos.Item2, cryptos.Item1);
            }
            return channelInfo;
        }

        public void RemoteOfferReceived(MediaDescription mediaOffer, string localAddress, INatConfiguration natConfig)
        {
            if (mediaOffer == null)
                return;

            lock (this._sync)
            {
				_localAddress = localAddress;
				_origin.Update(localAddress);
                // The local channel count before this offer, used afterwards to find local
                // channels the new offer no longer covers.
                int lastChannelIndex = LocalMediaDescription != null ? LocalMediaDescription.MediaChannels.Count : 0;

                var returnAddress = localAddress;
                var lastIndex = 0;
                var localChannels = new List<MediaChannelDescription>();
                for (int i = 0; i < mediaOffer.MediaChannels.Count; i++)
                {
                    // Counts every offer channel, including skipped Application ones, so lastIndex
                    // ends up equal to the offer's channel count.
                    lastIndex++;
                    MediaChannelDescription offerChannel = mediaOffer.MediaChannels[i];
                    if (offerChannel.MediaType == MediaType.Application)
                    {
                        continue;
                    }
                    var newChannelInfo = CreateOrUpdateLocalChannel(mediaOffer, offerChannel, i, natConfig, _srtpMode);
                    if (newChannelInfo != null)
                    {
                        if (newChannelInfo.MediaChannelDescription != null)
                        {
                            localChannels.Add(newChannelInfo.MediaChannelDescription);
                            // The address of the last channel that produced a description becomes
                            // the connection address of the answer. It stays localAddress if none
                            // did.
                            returnAddress = newChannelInfo.Address;
                        }
                    }
                }

                // Closes local channels that lie beyond the end of the offer. For example, with 3
                // local channels and a 2-channel offer, the channel at index 2 is removed by its
                // media type.
                if (LocalMediaDescription != null && lastIndex < lastChannelIndex)
                {
                    for (int i = lastIndex; i < lastChannelIndex; i++)
                    {
                        RemoveMediaChannel(LocalMediaDescription.MediaChannels[i].MediaType);
                    }
                }
                var localDescription = this._mediaDescriptionFactory.CreateLocalMediaDescription(returnAddress, _origin, localChannels, true);
                this.LocalMediaDescription = localDescription;

                this.RemoteMediaDescription = mediaOffer;

				// The event is raised while _sync is held, so handlers run inside the lock.
				this.OnMediaDescriptionChanged(localDescription, mediaOffer);
			}
			// Codecs are rebuilt outside the lock, after both descriptions have been stored.
			UpdateCodecs(mediaOffer);
		}

        /// <summary>
        /// For every local channel, applies the unicast answer mode. A SendReceive channel whose
        /// type is not in the accepted list becomes Inactive instead. For example, with audio and
        /// video both SendReceive and only Audio accepted, video goes Inactive.
        /// LocalMediaDescription must already exist.
        /// </summary>
        public void RemoteOfferSetAcceptedChannels(List<MediaType> acceptedMediaTypes) {

            if (acceptedMediaTypes == null) {
                return;
            }
            lock (_sync) {
                foreach (var localChannel in LocalMediaDescription.MediaChannels) {
                    if (localChannel != null) {
                        CommunicationMode answerCommMode = CommunicationModeHelper.AnswerUnicast(localChannel.CommunicationMode);
                        if (!acceptedMediaTypes.Contains(localChannel.MediaType) && localChannel.CommunicationMode==CommunicationMode.SendReceive) {
                            answerCommMode = CommunicationMode.Inactive;
                        }
                        localChannel.CommunicationMode = answerCommMode;
                    }
                }
            }

        }

        public void CloseMediaChannels()
        {
            if (Interlocked.Exchange(ref closed, 1) != 0)
                return;
            // Handlers are detached before Close so closing channels send nothing more to session
            // subscribers. Enumerating a ConcurrentDictionary does not throw if it changes
            // meanwhile.
            foreach (KeyValuePair<MediaType, IMediaChannel> kvp in _mediaChannels)
            {
                kvp.Value.MediaDataReceived -= MediaChannel_MediaDataReceived;
                kvp.Value.MediaDataTimedOut -= MediaChannel_MediaDataTimedOut;
                kvp.Value.Close();
            }
            _mediaChannels.Clear();
        }

        /// <summary>
        /// Forwards the channel's event arguments unchanged, with the session as sender.
        /// </summary>
        void MediaChannel_MediaDataReceived(object sender, MediaDataReceivedEventArgs e)
        {
            EventHandler<MediaDataReceivedEventArgs> handler = MediaDataReceived;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        void MediaChannel_MediaDataTimedOut(object sender, MediaDataTimedOutEventArgs e)
        {
            EventHandler<MediaDataTimedOutEventArgs> handler = MediaDataTimedOut;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public bool SetChannelConfig(CodecMediaType mediaType, MediaChannelConfig config)
        {
            // Converts the codec media type to a channel media type. Returns false when there is
            // no channel of that type or the channel rejects the config.
            var channelMediaType = mediaType.AsMediaType();
            IMediaChannel mediaChannel;
            if (_mediaChannels.TryGetValue(channelMediaType, out mediaChannel))
            {
                if (mediaChannel.SetChannelConfig(config))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Matches the offer channel with the local channel at the same index. With no local
        /// description or no channel at that index, it creates a new answer channel. With the same
        /// type, it regenerates the answer on the existing port. With a different type, it replaces
        /// the channel of the offered type.
        /// </summary>
        MediaChannelInfo CreateOrUpdateLocalChannel(
            MediaDescription mediaOffer,
            MediaChannelDescription offerChannel,
            int channelIndex,
            INatConfiguration natConfig,
            SRTPMode srtpMode)
        {
            MediaType mediaType = offerChannel.MediaType;
            string remoteAddress = mediaOffer.GetChannelRemoteAddress(offerChannel);

            if (this.LocalMediaDescription == null)
            {
                var newChannelAnswer = this.CreateNewAnswerChannel(offerChannel, natConfig, remoteAddress);
                return newChannelAnswer;
            }

            if (this.LocalMediaDescription.MediaChannels.Count <= channelIndex)
            {
                var newChannelAnswer = this.CreateNewAnswerChannel(offerChannel, natConfig, remoteAddress);
                return newChannelAnswer;
            }

            var existingChannel = this.LocalMediaDescription.MediaChannels[channelIndex];

            if (existingChannel.MediaType == mediaType)
            {
                // The answer mode is derived from both the offered mode and the mode the local
                // channel already had.
                var answerCommunicationMode = CommunicationModeHelper.AnswerRemoteCommunicationMode(offerChannel.CommunicationMode, existingChannel.CommunicationMode);
                var channelAnswer = _mediaDescriptionFactory.GenerateChannelAnswer(offerChannel, answerCommunicationMode, existingChannel.Port, srtpMode, withRtcpAttributes: true);

                IMediaChannel channel;
                _mediaChannels.TryGetValue(offerChannel.MediaType, out channel);
                if (channel != null)
                {
                    RtcpInfo rtcpInfo = RtcpInfo.Parse(offerChannel.Attributes);
                    channel.SetRtcpInfo(rtcpInfo);

                    var cryptos = GetCryptoDescriptions(offerChannel, channelAnswer);
                    if (cryptos != null)
                    {
                        channel.SetCryptoParameters(cryptos.Item2, cryptos.Item1);
                    }
                    // Reconnects only when the offered address or port differs from the channel's
                    // current remote endpoint.
                    if (remoteAddress != channel.RemoteAddress || offerChannel.Port != channel.RemotePort)
                    {
                        channel.ConnectToRemoteHost(remoteAddress, offerChannel.Port, channelAnswer);
                    }
                }

                // The reused answer keeps the existing local connection address and the port
                // chosen by the regenerated answer.
                return new MediaChannelInfo(this.LocalMediaDescription.Connection, channelAnswer.Port, channel, channelAnswer);
            }

            if (this.LocalMediaDescription.MediaChannels[channelIndex].MediaType != mediaType)
            {
                // The channel of the offered type is removed first. Otherwise
                // CreateNewAnswerChannel would find and reuse it instead of building a new one.
                RemoveMediaChannel(mediaType);
                var newChannelAnswer = this.CreateNewAnswerChannel(offerChannel, natConfig, remoteAddress);
                return newChannelAnswer;
            }

            return null;
        }

        /// <summary>
        /// Create a new local offer for the mentioned media type. If the local MediaDescription already exists it will update its hold state.
        /// </summary>
        public void LocalOffer(string localAddress, IEnumerable<MediaType> mediaTypes, MediaProtocol mediaProtocol, INatConfiguration natConfig)
        {
            // The first call builds a fresh offer from mediaTypes. Later calls ignore mediaTypes
            // and the protocol and only set every local channel back to SendReceive.
            _localAddress = localAddress;
            _origin.Update(localAddress);
            if (this.LocalMediaDescription == null)
            {
                LocalMediaDescription = CreateNewOffer(mediaTypes, mediaProtocol, natConfig);
            }
            else
            {
                foreach (var channel in LocalMediaDescription.MediaChannels)
                {
                    channel.CommunicationMode = CommunicationMode.SendReceive;
                }
            }
        }

        /// <summary>
        /// Returns false when there is no local description or the set of active types is
        /// unchanged, compared in both directions. For example, going from active {Audio} to
        /// {Audio, Video} is a change: audio is re-enabled and a new video channel is created.
        /// </summary>
        public bool LocalModify(string localAddress, IEnumerable<MediaType> mediaTypes, MediaProtocol mediaProtocol, INatConfiguration natConfig) {
            if (LocalMediaDescription == null) {
                return false;
            }

            // A copy is taken because entries are removed from it below, and the caller's sequence
            // must stay untouched.
            var newMediaTypes = mediaTypes.ToList();

            bool change = LocalMediaDescription.ActiveMediaTypes.Any(mediaType => !newMediaTypes.Contains(mediaType));
            if (!change) {
                change = newMediaTypes.Any(mediaType => !LocalMediaDescription.ActiveMediaTypes.Contains(mediaType));
            }

            if (!change) {
                return false;
            }

            HashSet<MediaType> allTypes = new HashSet<MediaType>();
            foreach (var chLocal in LocalMediaDescription.MediaChannels) {
                allTypes.Add(chLocal.MediaType);
            }
            foreach (var newMediaType in newMediaTypes) {
                allTypes.Add(newMediaType);
            }

            var newMediaDescriptionChannels = new List<MediaChannelDescription>();
            // Existing channels stay in their positions, and unwanted ones are only disabled. This
            // keeps indices aligned with the earlier description, since remote channels are paired
            // by index elsewhere.
            foreach (var chLocal in LocalMediaDescription.MediaChannels) {
                newMediaDescriptionChannels.Add(chLocal);
                if (!newMediaTypes.Contains(chLocal.MediaType)) {
                    chLocal.Disable();
                } else {
                    chLocal.Enable();

                    // Removing the types that already have a channel leaves only the types that
                    // need a new offer channel.
                    newMediaTypes.Remove(chLocal.MediaType);
                }
            }
            foreach (var mediaType in newMediaTypes) {
                var newChannelInfo = CreateNewOfferChannel(mediaType, mediaProtocol, natConfig);
                newMediaDescriptionChannels.Add(newChannelInfo.MediaChannelDescription);
            }
            // The regenerated offer keeps the previous connection address and the current origin.
            LocalMediaDescription = _mediaDescriptionFactory.GenerateOffer(LocalMediaDescription.Connection, newMediaDescriptionChannels, _origin);

            return true;
        }

        private MediaDescription CreateNewOffer(IEnumerable<MediaType> mediaTypes, MediaProtocol mediaProtocol, INatConfiguration natConfig)
        {
            List<MediaChannelDescription> channelOffers = new List<MediaChannelDescription>();

            // Falls back to _localAddress when no media types are given. Otherwise it uses the
            // address of the last channel created.
            var returnAddress = _localAddress;
            foreach (var mediaType in mediaTypes)
            {
                MediaChannelInfo newChannel = CreateNewOfferChannel(mediaType, mediaProtocol, natConfig);
                returnAddress = newChannel.Address;
                channelOffers.Add(newChannel.MediaChannelDescription);
            }
            return _mediaDescriptionFactory.GenerateOffer(returnAddress, channelOffers, _origin);
        }
        MediaChannelInfo CreateNewOfferChannel(MediaType mediaType, MediaProtocol mediaProtocol, INatConfiguration natConfig)
        {
            // The channel is created first so its port can be written into the SendReceive offer
            // description, then it is registered with the session.
            var channel = _mediaChannelInfoFactory.CreateMediaChannel(this._localAddress, mediaType,
                    mediaProtocol, natConfig);

            channel.MediaChannelDescription = _mediaDescriptionFactory.GenerateUnicastChannelOffer(mediaType, channel.Port,
                mediaProtocol, CommunicationMode.SendReceive);

            AddMediaChannel(mediaType, channel.MediaChannel);
            return channel;
        }
        
        public void LocalOfferHold()
        {
            UpdateLocalChannelHoldCM(isHold: true);
        }

        public void LocalOfferUnhold()
        {
            UpdateLocalChannelHoldCM(isHold: false);
        }

        /// <summary>
        /// Pairs each local channel with the remote channel at the same index. When the remote side
        /// has no channel there, hold assumes ReceiveOnly and unhold assumes SendReceive. The
        /// origin is updated before the lock and copied into the local description inside it.
        /// </summary>
        void UpdateLocalChannelHoldCM(bool isHold)
        {
			_origin.Update(null);
            lock (this._sync)
            {
                LocalMediaDescription.Origin = _origin;
                for (int i = 0; i < this.LocalMediaDescription.MediaChannels.Count; i++)
                {
                    MediaChannelDescription localChannel = this.LocalMediaDescription.MediaChannels[i];
                    MediaChannelDescription remoteChannel = GetRemoteChannelDescription(i);
                    if (isHold)
                    {
                        var remoteCommunicationMode = remoteChannel != null ? remoteChannel.CommunicationMode : CommunicationMode.ReceiveOnly;
                        localChannel.CommunicationMode = CommunicationModeHelper.LocalHold(localChannel.CommunicationMode, remoteCommunicationMode);
                    }
                    else
                    {
                        var remoteCommunicationMode = remoteChannel != null ? remoteChannel.CommunicationMode : CommunicationMode.SendReceive;
                        localChannel.CommunicationMode = CommunicationModeHelper.LocalUnhold(localChannel.CommunicationMode, remoteCommunicationMode);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when there is no remote description or the index is beyond the remote
        /// channel list.
        /// </summary>
        MediaChannelDescription GetRemoteChannelDescription(int channelIndex)
        {
            if (this.RemoteMediaDescription == null)
            {
                return null;
            }

            if (this.RemoteMediaDescription.MediaChannels.Count > channelIndex)
            {
                return this.RemoteMediaDescription.MediaChannels[channelIndex];
            }

            return null;
        }

        /// <summary>
        /// Applies a remote answer to the local channels of matching types, and skips answer
        /// channels with no local channel. A port of 0 forces the answer channel's mode to Inactive
        /// on the answer object itself, and no connection is made. The local offer must contain a
        /// description for every matched type, because it is passed straight to the crypto pairing.
        /// </summary>
        public void RemoteAnswerReceived(MediaDescription answer)
        {
            lock (this._sync)
            {
                foreach (var cannel in answer.MediaChannels)
                {
                    IMediaChannel localChannel = GetMediaChannel(cannel.MediaType);
                    if (localChannel != null)
                    {
                        if (cannel.Port == 0 && cannel.CommunicationMode != CommunicationMode.Inactive)
                        {
                            cannel.CommunicationMode = CommunicationMode.Inactive;
                        }
                        RtcpInfo rtcpInfo = RtcpInfo.Parse(cannel.Attributes);
                        localChannel.SetRtcpInfo(rtcpInfo);

                        if (cannel.Port != 0)
                        {
                            string remoteAddress = answer.GetChannelRemoteAddress(cannel);
                            localChannel.ConnectToRemoteHost(remoteAddress, cannel.Port, cannel);
                        }

                        MediaChannelDescription offer = LocalMediaDescription.GetChannelDescription(cannel.MediaType);
                        Common.OzTuple<CryptoDescription, CryptoDescription> cryptos = GetCryptoDescriptions(offer, cannel);
                        if (cryptos != null)
                        {
                            localChannel.SetCryptoParameters(cryptos.Item1, cryptos.Item2);
                        }
                    }
                }
                this.RemoteMediaDescription = answer;
                this.OnMediaDescriptionChanged(this.LocalMediaDescription, answer);
            }
			UpdateCodecs(answer);
		}

		/// <summary>
		/// The codec list passed to handlers is always empty. Codecs are applied separately in
		/// UpdateCodecs.
		/// </summary>
		void OnMediaDescriptionChanged(MediaDescription local, MediaDescription remote)
        {
            EventHandler<MediaDescriptionChangeEventArgs> handler = MediaDescriptionChanged;
            if (handler != null)
            {
                handler(this, new MediaDescriptionChangeEventArgs(local, remote, new List<CodecDescription>()));
            }
        }

        /// <summary>
        /// Takes the answer's first crypto and pairs it with the first offer crypto of the same
        /// suite type. It returns null when either list is empty or no suite matches. For example,
        /// if the answer lists suite X first and the offer lists Y then X, the offer's second entry
        /// is paired with the answer's first.
        /// </summary>
        Common.OzTuple<CryptoDescription, CryptoDescription> GetCryptoDescriptions(MediaChannelDescription offer, MediaChannelDescription answer)
        {
            if (answer.AvailableCryptos.Count == 0)
            {
                return null;
            }

            if (offer.AvailableCryptos.Count == 0)
            {
                return null;
            }

            CryptoDescription answerCryoto = answer.AvailableCryptos[0];
            CryptoDescription offerCryoto = null;
            foreach (var ofr in offer.AvailableCryptos)
            {
                if (answerCryoto.SrtpCryptoSuite.Type == ofr.SrtpCryptoSuite.Type)
                {
                    offerCryoto = ofr;
                    break;
                }
            }
            if (offerCryoto == null)
            {
                return null;
            }

            return new Common.OzTuple<CryptoDescription, CryptoDescription>(offerCryoto, answerCryoto);
        }
    
        /// <summary>
        /// Update the codecs based on the remote media description.
        /// </summary>
        void UpdateCodecs(MediaDescription remoteMediaDescription)
        {
            // FilterCodecs yields, per media type, the codecs both descriptions share, each with
            // local and remote payload types. Types with no local channel are skipped.
            var codecs = MediaDescriptionHelper.FilterCodecs(remoteMediaDescription, this.LocalMediaDescription);
            var channelStrategies = new Dictionary<int, ChannelMediaStrategy>();

            foreach (var cannel in codecs)
            {
                IMediaChannel channel;
                _mediaChannels.TryGetValue(cannel.MediaType, out channel);
                if (channel != null)
                {
                    var localCodecs = new Dictionary<int, ICodec>();
                    var remoteCodecs = new Dictionary<int, ICodec>();
                    var defaultPayloadType = new List<CodecPayloadType>();
                    foreach (var codec in cannel.Codecs)
                    {
                        var codecDescription = codec.CodecDescription;
                        var factory = _codecFactoryManager.GetCodecFactory(codecDescription);

                        var localPayloadType = codec.LocalPayloadType;
                        string localFmtp = this.LocalMediaDescription.GetFmtpString(codecDescription.MediaType, localPayloadType);
                        // An existing codec is reused unless its fmtp is non-null and differs from
                        // the new fmtp. A codec whose fmtp is null is always kept. If the stored
                        // fmtp is "x" and the description now has none, a new default codec is
                        // created.
                        ICodec localCodec = MediaStrategy.GetLocalCodec(channel.ChannelID, localPayloadType);

                        bool refresh = localCodec == null;
                        if (localCodec != null)
                        {
                            string givenFmtp = localCodec.GetFmtp();
                            refresh = givenFmtp != null && !givenFmtp.Equals(localFmtp);
                        }

                        if (refresh)
                        {
                            if (localFmtp != null)
                            {
                                localCodec = factory.CreateCodec(localFmtp);
                            }
                            else
                            {
                                localCodec = factory.CreateCodec();
                            }
                        }

                        if (localCodec != null)
                        {
                            // When two entries share a payload type, the first one wins.
                            if (!localCodecs.ContainsKey(localPayloadType))
                            {
                                localCodecs.Add(localPayloadType, localCodec);
                            }
                        }

                        var remotePayLoadType = codec.RemotePayloadType;
                        // RemoteMediaDescription is always stored by both callers before this
                        // method runs, so it is set here.
                        string remoteFmtp = this.RemoteMediaDescription.GetFmtpString(codecDescription.MediaType, remotePayLoadType);
                        var remoteCodec = MediaStrategy.GetRemoteCodec(channel.ChannelID, remotePayLoadType);

                        refresh = remoteCodec == null;
                        if (remoteCodec != null)
                        {
                            string givenFmtp = remoteCodec.GetFmtp();
                            refresh = givenFmtp != null && !givenFmtp.Equals(remoteFmtp);
                        }

                        if (refresh)
                        {
                            if (remoteFmtp != null)
                            {
                                remoteCodec = factory.CreateCodec(remoteFmtp);
                            }
                            else
                            {
                                remoteCodec = factory.CreateCodec();
                            }
                        }

                        if (remoteCodec != null)
                        {
                            if (!remoteCodecs.ContainsKey(remotePayLoadType))
                            {
                                remoteCodecs.Add(remotePayLoadType, remoteCodec);
                            }
                        }

                        // Default payload types follow the order of the filtered codecs.
                        defaultPayloadType.Add(codec.RemoteCodecPayloadType);
                    }
                    var strategy = new ChannelMediaStrategy(channel.ChannelID, channel.MediaType, localCodecs, remoteCodecs, null);
                    // Dictionary.Add throws if two filtered entries map to the same channel ID.
                    channelStrategies.Add(channel.ChannelID, strategy);
                    channel.SetMediaStrategy(strategy);

                    // Registering the strategy lets the next UpdateCodecs call find and reuse
                    // these codec instances through GetLocalCodec and GetRemoteCodec.
                    this.MediaStrategy.AddOrUpdateChannel(channel.ChannelID, strategy);
                    channel.SetDefaultPayloadTypes(defaultPayloadType);
                }
            }
        }
	}
}
