/*
 * Negotiates the media of one session. It builds local offers and answers as MediaDescription
 * objects, opens one IMediaChannel per media type, connects each to the remote endpoint and hands
 * it SRTP keys. RemoteOfferReceived and RemoteAnswerReceived pair local and remote channels by
 * type or list position and replace the descriptions under _sync. They then raise
 * MediaDescriptionChanged and finally rebuild each channel's codec strategy in UpdateCodecs.
 * LocalOffer, LocalModify and the hold methods reshape LocalMediaDescription before it is sent.
 * Data arriving on any channel is re-raised as MediaDataReceived, and CloseMediaChannels shuts all
 * channels once.
 */
namespace Ozeki.Media
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    /// <summary>
    /// MediaSession class. It contains the session description, each channel objects and information both local and remote side.
    /// </summary>
    public class MediaSession : IMediaSession
    {
        private IMediaChannelInfoFactory _mediaChannelInfoFactory;
        private IMediaDescriptionFactory _mediaDescriptionFactory;
        private ICodecFactoryManager _codecFactoryManager;
        /// <summary>
        /// Keyed by media type, so the session holds at most one live channel per type, such as one
        /// audio and one video.
        /// </summary>
        private ConcurrentDictionary<MediaType, IMediaChannel> _mediaChannels;
        /// <summary>
        /// Set by LocalOffer and RemoteOfferReceived. Channel creation reads it as the address to
        /// bind and to advertise.
        /// </summary>
        private string _localAddress;
        private Ozeki.Common.SRTPMode _srtpMode;
        /// <summary>
        /// Serializes the negotiation steps that read and replace the local and remote descriptions
        /// and the channel set.
        /// </summary>
        private object _sync = new object();
        /// <summary>
        /// A single origin is reused for every description this session generates. Its address is
        /// refreshed on each offer or answer.
        /// </summary>
        private LocalOrigin _origin;
        /// <summary>
        /// Set to 1 by the first CloseMediaChannels call through Interlocked.Exchange. The code
        /// never sets it back to 0.
        /// </summary>
        private int closed;

        /// <summary>
        /// Gets the local <seealso cref="MediaDescription"/> that describes the local media configuration.
        /// </summary>
        public MediaDescription LocalMediaDescription { get; private set; }

        /// <summary>
        /// Gets or sets the remote <seealso cref="MediaDescription"/> that describes the remote media configuration.
        /// </summary>
        public MediaDescription RemoteMediaDescription { get; set; }

        /// <summary>
        /// Gets the media strategy that describes the active codecs.
        /// </summary>
        public IMediaStrategy MediaStrategy { get; private set; }

        /// <summary>
        /// Represents the method that will handle media data received from remote side event.
        /// </summary>
        public event EventHandler<MediaDataReceivedEventArgs> MediaDataReceived;

        /// <summary>
        /// Represents the method that will handle media channel created event.
        /// </summary>
        public event EventHandler<MediaChannelCreatedEventArgs> MediaChannelCreated;

        /// <summary>
        /// Represents the method that will handle media description changed event.
        /// </summary>
        public event EventHandler<MediaDescriptionChangeEventArgs> MediaDescriptionChanged;

        /// <summary>
        /// Gets the audio media channel.
        /// </summary>
        internal IMediaChannel AudioChannel
        {
            // Returns null when no audio channel has been created yet.
            get
            {
                IMediaChannel channel;
                this._mediaChannels.TryGetValue(MediaType.Audio, out channel);
                return channel;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MediaSession" /> class.
        /// </summary>
        /// <param name="sessionId">A media session id.</param>
        /// <param name="sessionVersion">A media session version.</param>
        /// <param name="srtpMode">A srtp encryption mode.</param>
        /// <param name="mediaChannelInfoFactory">A media channel info factory.</param>
        /// <param name="mediaNegotiator">A media description factory.</param>
        /// <param name="codecs">A codec factory manager.</param>
        public MediaSession(string sessionId, ulong sessionVersion, Ozeki.Common.SRTPMode srtpMode, IMediaChannelInfoFactory mediaChannelInfoFactory, IMediaDescriptionFactory mediaNegotiator, ICodecFactoryManager codecs)
        {
            this._mediaChannelInfoFactory = mediaChannelInfoFactory;
            this._mediaDescriptionFactory = mediaNegotiator;
            this._codecFactoryManager = codecs;
            // The origin starts with user name "-", with the given session id and version, and
            // with no address. The address is filled in later by Update.
            this._origin = new LocalOrigin("-", sessionId, sessionVersion, null);
            this._srtpMode = srtpMode;
            this._mediaChannels = new ConcurrentDictionary<MediaType, IMediaChannel>();
            // Starts empty. UpdateCodecs adds a ChannelMediaStrategy per channel once a remote
            // description is known.
            this.MediaStrategy = new MediaStrategy();
        }
    
        /// <summary>
        /// Whether or not it can send media of a specific type.
        /// </summary>
        /// <param name="mediaType">The type of the media to send.</param>
        /// <returns><seealso cref="true"/> if media is able to send, otherwise <seealso cref="false"/>.</returns>
        public bool CanSendMedia(MediaType mediaType)
        {
            // LocalMediaDescription must already exist. A media type that has no channel in it can
            // neither send nor receive.
            MediaChannelDescription description = this.LocalMediaDescription.GetChannelDescription(mediaType);
            if (description == null)
            {
                return false;
            }

            return description.CanSendMedia();
        }

        /// <summary>
        /// Whether or not it can receive media of a specific type.
        /// </summary>
        /// <param name="mediaType">The type of the media to receive.</param>
        /// <returns><seealso cref="true"/> if media is able to receive, otherwise <seealso cref="false"/>.</returns>
        public bool CanReceiveMedia(MediaType mediaType)
        {
            MediaChannelDescription description = this.LocalMediaDescription.GetChannelDescription(mediaType);
            if (description == null)
            {
                return false;
            }

            return description.CanReceiveMedia();
        }

        /// <summary>
        /// Gets media types that describe remote media channels.
        /// </summary>
        /// <returns>Supported remote media types.</returns>
        public IEnumerable<MediaType> GetRemoteMediaTypes()
        {
            if (this.RemoteMediaDescription == null)
            {
                // Before any remote description arrives, callers get an empty list instead of
                // null.
                return new List<MediaType>();
            }

            // ToList takes a snapshot, so later changes to the remote description do not alter the
            // returned sequence.
            return this.RemoteMediaDescription.MediaChannels.Select(e => e.MediaType).ToList();
        }

        /// <summary>
        /// Gets a media channel based on the media type.
        /// </summary>
        /// <param name="mediaType">The type of the media channel.</param>
        /// <returns>A media channel object. If channel doesn't exist then null value will be returned.</returns>
        public IMediaChannel GetMediaChannel(MediaType mediaType)
        {
            IMediaChannel channel;
            this._mediaChannels.TryGetValue(mediaType, out channel);
            return channel;
        }

        private void AddMediaChannel(MediaType mediaType, IMediaChannel mediaChannel)
        {
            // The session subscribes before storing the channel, so its data events reach
            // MediaDataReceived. If a channel of this type is already stored, TryAdd keeps that
            // one.
            mediaChannel.MediaDataReceived += this.MediaChannel_MediaDataReceived;
            this._mediaChannels.TryAdd(mediaType, mediaChannel);
        }

        private void RemoveMediaChannel(MediaType mediaType)
        {
            IMediaChannel channel;
            // A type with no stored channel is ignored. A channel is closed only by the call that
            // actually removed it.
            bool channelRemoved = this._mediaChannels.TryRemove(mediaType, out channel);

            if (channelRemoved)
            {
                channel.Close();
            }
        }

        private MediaChannelInfo CreateNewAnswerChannel(MediaChannelDescription channelOffer, Ozeki.Network.INatConfiguration natConfig, string remoteAddress)
        {
            // One channel per media type is kept. If a channel of the offered type already exists,
            // it is reused and its current remote endpoint is reported, and no new channel or
            // description is built.
            IMediaChannel anotherChannel = this.GetMediaChannel(channelOffer.MediaType);

            if (anotherChannel != null)
            {
                return new MediaChannelInfo(anotherChannel.RemoteAddress, anotherChannel.RemotePort, anotherChannel);
            }

            // The answer direction mirrors the offer. A remote SendOnly stream is answered as
            // ReceiveOnly.
            CommunicationMode answerCommunicationMode = CommunicationModeHelper.AnswerUnicast(channelOffer.CommunicationMode);
            // The factory creates the channel and the channel's answer description, using the
            // local address, NAT data and the session's SRTP mode.
            MediaChannelInfo channelInfo = this._mediaChannelInfoFactory.CreateNewChannelAnswer(this._localAddress, channelOffer, natConfig, answerCommunicationMode, this._srtpMode);
            this.AddMediaChannel(channelInfo.MediaChannel.MediaType, channelInfo.MediaChannel);

            // connect the local media channel with the remote media channel
            if (channelInfo.MediaChannelDescription.Port != 0 && channelOffer.Port != 0)
            {
                // Port 0 marks a rejected or disabled stream in SDP. The channel is connected only
                // when both the local answer and the remote offer carry a real port.
                channelInfo.MediaChannel.ConnectToRemoteHost(remoteAddress, channelOffer.Port, channelInfo.MediaChannelDescription);
            }

            MediaChannelDescription localChannelAnswer = channelInfo.MediaChannelDescription;
            // This side is answering, so the local answer's crypto goes first and the remote
            // offer's second. At both call sites the first argument is the description this
            // session produced.
            OzTuple<CryptoDescription, CryptoDescription> cryptoDescriptions = this.GetCryptoDescriptions(channelOffer, localChannelAnswer);
            if (cryptoDescriptions != null)
            {
                channelInfo.MediaChannel.SetCryptoParameters(cryptoDescriptions.Item2, cryptoDescriptions.Item1);
            }

            return channelInfo;
        }

        /// <summary>
        /// Creates local media description when a call has received from a remote party.
        /// </summary>
        /// <param name="mediaOffer">A media description from a remote party.</param>
        /// <param name="localAddress">A local address.</param>
        /// <param name="natConfig">It contains the information pulic ip address, port and network sharing address.</param>
        public void RemoteOfferReceived(MediaDescription mediaOffer, string localAddress, Ozeki.Network.INatConfiguration natConfig)
        {
            // A null offer is ignored without touching any state.
            if (mediaOffer == null)
            {
                return;
            }

            lock (this._sync)
            {
                this._localAddress = localAddress;
                this._origin.Update(localAddress);
                // The channel count is taken before the loop. Local channels past the end of the
                // offer are closed afterwards.
                int numberOfLocalChannels = this.LocalMediaDescription != null ? this.LocalMediaDescription.MediaChannels.Count : 0;
                string localSDPAddress = localAddress;
                // Counts every offered channel, including those of Unknown type, so after the loop
                // it equals the offer's channel count.
                int i = 0;
                List<MediaChannelDescription> channelAnswers = new List<MediaChannelDescription>();

                // Offer channels are paired with local channels by their index, not by type. That
                // is why the loop index is passed to CreateOrUpdateLocalChannel.
                for (int j = 0; j < mediaOffer.MediaChannels.Count; j++)
                {
                    i++;
                    MediaChannelDescription offerChannel = mediaOffer.MediaChannels[j];

                    // Channels of Unknown type get no answer entry but still count towards the
                    // index.
                    if (offerChannel.MediaType == MediaType.Unknown)
                    {
                        continue;
                    }

                    // Each call creates a new channel, or reuses and reconnects the existing one,
                    // and returns its answer description.
                    MediaChannelInfo channelInfo = this.CreateOrUpdateLocalChannel(mediaOffer, offerChannel, j, natConfig, this._srtpMode);
                    if (channelInfo != null && channelInfo.MediaChannelDescription != null)
                    {
                        channelAnswers.Add(channelInfo.MediaChannelDescription);
                        // The description's connection address ends up as the address of the last
                        // channel that produced an answer. If none did, the local address is kept.
                        localSDPAddress = channelInfo.Address;
                    }
                }

                if (this.LocalMediaDescription != null && i < numberOfLocalChannels)
                {
                    for (int j = i; j < numberOfLocalChannels; j++)
                    {
                        // For example, with three local channels and an offer of two, the channel
                        // at index 2 is dropped by its media type.
                        this.RemoveMediaChannel(this.LocalMediaDescription.MediaChannels[j].MediaType);
                    }
                }

                // The new local description holds one answer per answered offer channel, in offer
                // order.
                MediaDescription localMediaDescriptionAnswer = this._mediaDescriptionFactory.CreateLocalMediaDescription(localSDPAddress, this._origin, channelAnswers, true);
                this.LocalMediaDescription = localMediaDescriptionAnswer;
                this.RemoteMediaDescription = mediaOffer;

                // Both descriptions are stored before the event fires, so handlers see the new
                // pair. The handler runs while _sync is held.
                this.OnMediaDescriptionChanged(localMediaDescriptionAnswer, mediaOffer);
            }

            // Runs after the lock is released. It reads RemoteMediaDescription, which was just set
            // to this offer.
            this.UpdateCodecs(mediaOffer);
        }

        /// <summary>
        /// Sets accepted media channels. Important: This method has to be called before remote offer received.
        /// </summary>
        /// <param name="acceptedMediaTypes">Accepted media types.</param>
        public void RemoteOfferSetAcceptedChannels(List<MediaType> acceptedMediaTypes)
        {
            // Needs an existing LocalMediaDescription. Per the summary, this must run before the
            // remote offer is processed.
            if (acceptedMediaTypes == null)
            {
                return;
            }

            lock (this._sync)
            {
                foreach (MediaChannelDescription description in this.LocalMediaDescription.MediaChannels)
                {
                    if (description == null)
                    {
                        continue;
                    }

                    // Each stored mode is replaced by its unicast answer, for example a SendOnly
                    // channel becomes ReceiveOnly.
                    CommunicationMode cmAnswer = CommunicationModeHelper.AnswerUnicast(description.CommunicationMode);

                    // Only SendReceive channels of types outside the accepted list are switched
                    // off. A non-accepted SendOnly channel still becomes ReceiveOnly.
                    if (!acceptedMediaTypes.Contains(description.MediaType) && description.CommunicationMode == CommunicationMode.SendReceive)
                    {
                        cmAnswer = CommunicationMode.Inactive;
                    }

                    description.CommunicationMode = cmAnswer;
                }
            }
        }

        /// <summary>
        /// Closes all media channels.
        /// </summary>
        public void CloseMediaChannels()
        {
            // Only the first caller gets past this check. Later or concurrent calls return
            // immediately.
            if (Interlocked.Exchange(ref this.closed, 1) != 0)
            {
                return;
            }

            foreach (KeyValuePair<MediaType, IMediaChannel> kvp in this._mediaChannels)
            {
                // The handler is detached before Close, so a closing channel cannot raise further
                // MediaDataReceived events through this session.
                kvp.Value.MediaDataReceived -= this.MediaChannel_MediaDataReceived;
                kvp.Value.Close();
            }

            this._mediaChannels.Clear();
        }

        void MediaChannel_MediaDataReceived(object sender, MediaDataReceivedEventArgs e)
        {
            // The delegate is copied first, so a subscriber removed on another thread cannot leave
            // a null to be invoked. The session, not the channel, is passed as sender.
            EventHandler<MediaDataReceivedEventArgs> handler = this.MediaDataReceived;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Sets a media channel config by media type.
        /// </summary>
        /// <param name="mediaType">The type of media channel. It has to be an audio or video type.</param>
        /// <param name="config">The new channel configuration.</param>
        /// <returns><seealso cref="true"/> if setting was successful, otherwise <seealso cref="false"/>.</returns>
        public bool SetChannelConfig(CodecMediaType mediaType, MediaChannelConfig config)
        {
            MediaType channelType = mediaType.AsMediaType();
            IMediaChannel mediaChannel;
            // Returns false when no channel of the converted type exists. Otherwise the channel's
            // own SetChannelConfig result is returned.
            return this._mediaChannels.TryGetValue(channelType, out mediaChannel) && mediaChannel.SetChannelConfig(config);
        }

        private MediaChannelInfo CreateOrUpdateLocalChannel(MediaDescription mediaOffer, MediaChannelDescription offerChannel, int channelIndex, Ozeki.Network.INatConfiguration natConfig, Ozeki.Common.SRTPMode srtpMode)
        {
            MediaType mediaType = offerChannel.MediaType;
            // The address comes from the offer's channel-level or session-level connection data,
            // through GetChannelRemoteAddress.
            string remoteMediaAddress = mediaOffer.GetChannelRemoteAddress(offerChannel);

            if (this.LocalMediaDescription == null)
            {
                // With no earlier local description, every offered channel is new.
                return this.CreateNewAnswerChannel(offerChannel, natConfig, remoteMediaAddress);
            }
            else if (this.LocalMediaDescription.MediaChannels.Count <= channelIndex)
            {
                // The offer has more channels than the local description, so this index has no
                // local counterpart and gets a new channel.
                return this.CreateNewAnswerChannel(offerChannel, natConfig, remoteMediaAddress);
            }

            // The same position held a channel in the earlier local description, so this is a
            // re-offer for an existing stream.
            MediaChannelDescription localChannelOffer = this.LocalMediaDescription.MediaChannels[channelIndex];

            if (localChannelOffer.MediaType == mediaType)
            {
                // The answer mode combines the new remote mode with the mode this side last used.
                // For example, a remote SendReceive against a local Inactive gives SendOnly.
                CommunicationMode cmAnswer = CommunicationModeHelper.AnswerRemoteCommunicationMode(offerChannel.CommunicationMode, localChannelOffer.CommunicationMode);
                // The local port of the earlier description is reused, so the stream keeps its
                // local endpoint across re-offers.
                MediaChannelDescription channelAnswer = this._mediaDescriptionFactory.GenerateChannelAnswer(offerChannel, cmAnswer, localChannelOffer.Port, srtpMode, true);
                IMediaChannel channel;
                // The channel may be absent. Then no crypto or connection is applied, and the
                // returned info carries a null channel.
                this._mediaChannels.TryGetValue(offerChannel.MediaType, out channel);
                if (channel != null)
                {
                    // connect the local RTP media channel with the remote RTP media channel
                    OzTuple<CryptoDescription, CryptoDescription> cryptoDescriptions = this.GetCryptoDescriptions(offerChannel, channelAnswer);
                    if (cryptoDescriptions != null)
                    {
                        // Crypto is refreshed on every re-offer, with the local answer's crypto
                        // first and the remote offer's second.
                        channel.SetCryptoParameters(cryptoDescriptions.Item2, cryptoDescriptions.Item1);
                    }

                    // The channel reconnects only if the remote address or port changed, so an
                    // unchanged re-offer leaves the socket target as it is.
                    if (remoteMediaAddress != channel.RemoteAddress || offerChannel.Port != channel.RemotePort)
                    {
                        channel.ConnectToRemoteHost(remoteMediaAddress, offerChannel.Port, channelAnswer);
                    }
                }

                // The answer reuses the connection address of the current local description.
                return new MediaChannelInfo(this.LocalMediaDescription.Connection, channelAnswer.Port, channel, channelAnswer);
            }
            else if (this.LocalMediaDescription.MediaChannels[channelIndex].MediaType != mediaType)
            {
                // remove the original media channel
                this.RemoveMediaChannel(mediaType);
                // The stored channel of the offered type is removed before a fresh answer channel
                // is created for this position.
                return this.CreateNewAnswerChannel(offerChannel, natConfig, remoteMediaAddress);
            }

            return null;
        }

        /// <summary>
        /// Creates a new local media description. 
        /// </summary>
        /// <param name="localAddress">A local address.</param>
        /// <param name="mediaTypes">A list which contains the media types that a sip user agent wants to negotiate could be audio, video etc.</param>
        /// <param name="mediaProtocol">A media transmission protocol could be RTP or SRTP.</param>
        /// <param name="natConfig">It contains the information pulic ip address, port and network sharing address.</param>
        public void LocalOffer(string localAddress, IEnumerable<MediaType> mediaTypes, MediaProtocol mediaProtocol, Ozeki.Network.INatConfiguration natConfig)
        {
            // Not guarded by _sync. Any later channel creation uses the address stored here.
            this._localAddress = localAddress;
            this._origin.Update(localAddress);

            if (this.LocalMediaDescription == null)
            {
                // The first call builds one channel and one offer entry per requested media type.
                this.LocalMediaDescription = this.CreateNewOffer(mediaTypes, mediaProtocol, natConfig);
            }
            else
            {
                // Later calls leave the channel set as it is and ignore mediaTypes. They only
                // reset every existing channel to SendReceive, for example after a hold.
                foreach (MediaChannelDescription description in this.LocalMediaDescription.MediaChannels)
                {
                    description.CommunicationMode = CommunicationMode.SendReceive;
                }
            }
        }

        /// <summary>
        /// Modifies the current local media description.
        /// </summary>
        /// <param name="localAddress">A local address.</param>
        /// <param name="mediaTypes">A list which contains the media types that a sip user agent wants to negotiate could be audio, video etc.</param>
        /// <param name="mediaProtocol">A media transmission protocol could be RTP or SRTP.</param>
        /// <param name="natConfig">It contains the information pulic ip address, port and network sharing address.</param>
        /// <returns>Returns true or false depends on the result of modification.</returns>
        public bool LocalModify(string localAddress, IEnumerable<MediaType> mediaTypes, MediaProtocol mediaProtocol, Ozeki.Network.INatConfiguration natConfig)
        {
            // Returns false if no local description exists yet or if nothing changed.
            if (this.LocalMediaDescription == null)
            {
                return false;
            }

            // A private copy is taken because matched types are removed from it further down.
            List<MediaType> mTypes = mediaTypes.ToList();

            // A change exists if an active type is no longer requested or a requested type is not
            // active. For example, active {Audio} and requested {Audio, Video} needs a new offer.
            bool shouldBeModify = this.LocalMediaDescription.ActiveMediaTypes.Any(mediaType => !mTypes.Contains(mediaType));
            if (!shouldBeModify)
            {
                shouldBeModify = mTypes.Any(mediaType => !this.LocalMediaDescription.ActiveMediaTypes.Contains(mediaType));
            }

            if (!shouldBeModify)
            {
                return false;
            }

            HashSet<MediaType> channels = new HashSet<MediaType>();

            foreach (MediaChannelDescription description in this.LocalMediaDescription.MediaChannels)
            {
                channels.Add(description.MediaType);
            }

            foreach (MediaType mediaType in mTypes)
            {
                channels.Add(mediaType);
            }

            List<MediaChannelDescription> channelOffers = new List<MediaChannelDescription>();

            // Existing channels keep their positions and are disabled rather than dropped, because
            // offers and answers are paired by list index.
            foreach (MediaChannelDescription description in this.LocalMediaDescription.MediaChannels)
            {
                channelOffers.Add(description);

                if (!mTypes.Contains(description.MediaType))
                {
                    // mute this channel
                    description.Disable();
                }
                else
                {
                    // enable this channel
                    description.Enable();
                    // Types already present are removed here, so only new types remain for the
                    // next loop.
                    mTypes.Remove(description.MediaType);
                }
            }

            // Each remaining type gets a new channel appended after the existing ones.
            foreach (MediaType mediaType in mTypes)
            {
                MediaChannelInfo channelInfo = this.CreateNewOfferChannel(mediaType, mediaProtocol, natConfig);
                channelOffers.Add(channelInfo.MediaChannelDescription);
            }

            // The new offer keeps the current connection address and the shared origin.
            this.LocalMediaDescription = this._mediaDescriptionFactory.GenerateOffer(this.LocalMediaDescription.Connection, channelOffers, this._origin, true);
            return true;
        }

        private MediaDescription CreateNewOffer(IEnumerable<MediaType> mediaTypes, MediaProtocol mediaProtocol, Ozeki.Network.INatConfiguration natConfig)
        {
            List<MediaChannelDescription> mediaOffers = new List<MediaChannelDescription>();
            // Keeps the stored local address if no media types are given.
            string localSDPAddress = this._localAddress;

            foreach (MediaType mediaType in mediaTypes)
            {
                MediaChannelInfo channelInfo = this.CreateNewOfferChannel(mediaType, mediaProtocol, natConfig);
                // The last created channel's address becomes the description's connection address.
                localSDPAddress = channelInfo.Address;
                mediaOffers.Add(channelInfo.MediaChannelDescription);
            }

            return this._mediaDescriptionFactory.GenerateOffer(localSDPAddress, mediaOffers, this._origin, true);
        }

        private MediaChannelInfo CreateNewOfferChannel(MediaType mediaType, MediaProtocol mediaProtocol, Ozeki.Network.INatConfiguration natConfig)
        {
            // The factory opens the channel on the local address. Its port is then written into
            // the offer description.
            MediaChannelInfo channelInfo = this._mediaChannelInfoFactory.CreateMediaChannel(this._localAddress, mediaType, mediaProtocol, natConfig, 0);
            // New offer channels always start as SendReceive unicast.
            channelInfo.MediaChannelDescription = this._mediaDescriptionFactory.GenerateUnicastChannelOffer(mediaType, channelInfo.Port, mediaProtocol, CommunicationMode.SendReceive);
            // The channel is stored and subscribed before the description is returned, so it
            // exists when the answer arrives.
            this.AddMediaChannel(mediaType, channelInfo.MediaChannel);
            return channelInfo;
        }

        /// <summary>
        /// Holds all of the media channels
        /// </summary>
        public void LocalOfferHold()
        {
            this.UpdateLocalChannelHoldCM(true);
        }

        /// <summary>
        /// Unholds all of the media channels.
        /// </summary>
        public void LocalOfferUnhold()
        {
            this.UpdateLocalChannelHoldCM(false);
        }

        private void UpdateLocalChannelHoldCM(bool isHold)
        {
            // The origin is refreshed outside the lock and then assigned to the local description,
            // so the re-offer carries it.
            this._origin.Update(null);
            lock (this._sync)
            {
                this.LocalMediaDescription.Origin = this._origin;
                for (int j = 0; j < this.LocalMediaDescription.MediaChannels.Count; j++)
                {
                    MediaChannelDescription localChannel = this.LocalMediaDescription.MediaChannels[j];

                    // The remote channel is matched by index. It is null when there is no remote
                    // description or it has fewer channels.
                    MediaChannelDescription remoteChannel = this.GetRemoteChannelDescription(j);

                    if (isHold)
                    {
                        // With no remote channel, the remote side is assumed to be SendReceive. A
                        // local SendReceive channel then holds as SendOnly.
                        CommunicationMode cmRemote = remoteChannel != null ? remoteChannel.CommunicationMode : CommunicationMode.SendReceive;
                        localChannel.CommunicationMode = CommunicationModeHelper.LocalHold(localChannel.CommunicationMode, cmRemote);
                    }
                    else
                    {
                        CommunicationMode cmRemote = remoteChannel != null ? remoteChannel.CommunicationMode : CommunicationMode.Unknown;
                        // The remote mode is computed, but LocalUnhold ignores it, so every
                        // channel becomes SendReceive.
                        localChannel.CommunicationMode = CommunicationModeHelper.LocalUnhold(localChannel.CommunicationMode, cmRemote);
                    }
                }
            }
        }

        private MediaChannelDescription GetRemoteChannelDescription(int channelIndex)
        {
            if (this.RemoteMediaDescription == null)
            {
                return null;
            }

            // Bounds check, so a shorter remote description gives null instead of an exception.
            if (this.RemoteMediaDescription.MediaChannels.Count > channelIndex)
            {
                return this.RemoteMediaDescription.MediaChannels[channelIndex];
            }

            return null;
        }

        /// <summary>
        /// Creates remote media description when other party gives media answer.
        /// </summary>
        /// <param name="answer">A media description from a remote party.</param>
        public void RemoteAnswerReceived(MediaDescription answer)
        {
            // The answer must not be null. Only remote channels whose type already has a local
            // channel are acted on.
            lock (this._sync)
            {
                foreach (MediaChannelDescription remoteChannelAnswer in answer.MediaChannels)
                {
                    IMediaChannel anotherChannel = this.GetMediaChannel(remoteChannelAnswer.MediaType);

                    if (anotherChannel != null)
                    {
                        // A port of 0 means the stream was rejected, so its mode is forced to
                        // Inactive on the stored answer.
                        if (remoteChannelAnswer.Port == 0 && remoteChannelAnswer.CommunicationMode != CommunicationMode.Inactive)
                        {
                            remoteChannelAnswer.CommunicationMode = CommunicationMode.Inactive;
                        }

                        // The channel connects only to a real remote port, taking the
                        // channel-level or session-level address.
                        if (remoteChannelAnswer.Port != 0)
                        {
                            string remoteMediaAddress = answer.GetChannelRemoteAddress(remoteChannelAnswer);
                            anotherChannel.ConnectToRemoteHost(remoteMediaAddress, remoteChannelAnswer.Port, remoteChannelAnswer);
                        }
                        
                        MediaChannelDescription anotherChannelOffer = this.LocalMediaDescription.GetChannelDescription(remoteChannelAnswer.MediaType);
                        // Here the local offer is the first crypto and the remote answer the
                        // second. This mirrors the answerer path, so the local side is always
                        // first.
                        OzTuple<CryptoDescription, CryptoDescription> cryptoDescriptions = this.GetCryptoDescriptions(anotherChannelOffer, remoteChannelAnswer);
                        if (cryptoDescriptions != null)
                        {
                            anotherChannel.SetCryptoParameters(cryptoDescriptions.Item1, cryptoDescriptions.Item2);
                        }
                    }
                }

                // The answer is stored and the event raised while _sync is held. Codecs are
                // updated after the lock is released.
                this.RemoteMediaDescription = answer;
                this.OnMediaDescriptionChanged(this.LocalMediaDescription, answer);
            }

            this.UpdateCodecs(answer);
        }

        private void OnMediaDescriptionChanged(MediaDescription local, MediaDescription remote)
        {
            EventHandler<MediaDescriptionChangeEventArgs> handler = this.MediaDescriptionChanged;

            if (handler != null)
            {
                // Handlers always receive an empty codec list from this session.
                handler(this, new MediaDescriptionChangeEventArgs(local, remote, new List<CodecDescription>()));
            }
        }

        private OzTuple<CryptoDescription, CryptoDescription> GetCryptoDescriptions(MediaChannelDescription offer, MediaChannelDescription answer)
        {
            // Returns null when either side has no crypto attributes. The channel then keeps its
            // earlier crypto settings.
            if (answer.AvailableCryptos.Count == 0)
            {
                return null;
            }

            if (offer.AvailableCryptos.Count == 0)
            {
                return null;
            }

            // Only the answer's first crypto is used. The offer is searched for the first entry
            // with the same suite type.
            CryptoDescription cryptoAnswer = answer.AvailableCryptos[0];
            CryptoDescription cryptoOffer = null;
            foreach (CryptoDescription desc in offer.AvailableCryptos)
            {
                if (cryptoAnswer.SrtpCryptoSuite.Type == desc.SrtpCryptoSuite.Type)
                {
                    cryptoOffer = desc;
                    break;
                }
            }

            // There is no common suite, so no SRTP parameters are set.
            if (cryptoOffer == null)
            {
                return null;
            }

            // The offer's crypto is Item1 and the answer's is Item2. Callers swap them as needed
            // so the local side is passed first.
            return new OzTuple<CryptoDescription , CryptoDescription>(cryptoOffer , cryptoAnswer);
        }

        private void UpdateCodecs(MediaDescription remoteMediaDescription)
        {
            // Pairs the codecs accepted in both descriptions per media type. Each pair carries the
            // local and remote payload numbers.
            List<FilterCodecChannelInfo> filteredChannels = MediaDescriptionHelper.FilterCodecs(remoteMediaDescription, this.LocalMediaDescription);
            Dictionary<int, ChannelMediaStrategy> newMediaStrategies = new Dictionary<int, ChannelMediaStrategy>();
            foreach (FilterCodecChannelInfo filteredChannel in filteredChannels)
            {
                IMediaChannel mediaChannel;
                this._mediaChannels.TryGetValue(filteredChannel.MediaType, out mediaChannel);
                // Filtered channels without a live local channel are skipped.
                if (mediaChannel == null)
                {
                    continue;
                }

                Dictionary<int, ICodec> localDynamicPayloadTypes = new Dictionary<int, ICodec>();
                Dictionary<int, ICodec> remoteDynamicPayloadTypes = new Dictionary<int, ICodec>();
                List<CodecPayloadType> defaultPayloadTypes = new List<CodecPayloadType>();

                foreach (FilterCodecInfo codecInfo in filteredChannel.Codecs)
                {
                    CodecDescription codecDescription = codecInfo.CodecDescription;
                    // One factory serves both the local and remote codec of a pair, so both sides
                    // use the same codec type.
                    ICodecFactory codecFactory = this._codecFactoryManager.GetCodecFactory(codecDescription);
                    int localPayloadType = codecInfo.LocalPayloadType;
                    string localFmtpOffer = LocalMediaDescription.GetFmtpString(codecDescription.MediaType, localPayloadType);
                    // The codec stored in the previous strategy for this payload number is reused
                    // when possible.
                    ICodec localCodec = MediaStrategy.GetLocalCodec(mediaChannel.ChannelID, localPayloadType);
                    bool createNewCodec = localCodec == null;
                    if (localCodec != null)
                    {
                        string fmtp = localCodec.GetFmtp();
                        // A stored codec is replaced only when its fmtp is non-null and differs
                        // from the description's fmtp. A stored codec with null fmtp is kept.
                        createNewCodec = fmtp != null && !fmtp.Equals(localFmtpOffer);
                    }

                    if (createNewCodec)
                    {
                        // A codec is created from the fmtp text when the description has one for
                        // this payload, otherwise with default settings.
                        localCodec = localFmtpOffer != null ? codecFactory.CreateCodec(localFmtpOffer) : codecFactory.CreateCodec();
                    }

                    // If two filtered codecs share a payload number, the first one kept wins.
                    if (localCodec != null && localDynamicPayloadTypes.ContainsKey(localPayloadType) == false)
                    {
                        localDynamicPayloadTypes.Add(localPayloadType, localCodec);
                    }

                    int remotePayloadType = codecInfo.RemotePayloadType;
                    // Reads the stored RemoteMediaDescription rather than the argument. Both
                    // callers set it to the same description first.
                    string remoteFmtpOffer = this.RemoteMediaDescription.GetFmtpString(codecDescription.MediaType, remotePayloadType);
                    ICodec remoteCodec = MediaStrategy.GetRemoteCodec(mediaChannel.ChannelID, remotePayloadType);
                    createNewCodec = remoteCodec == null;
                    if (remoteCodec != null)
                    {
                        string fmtp = remoteCodec.GetFmtp();
                        createNewCodec = fmtp != null && !fmtp.Equals(remoteFmtpOffer);
                    }

                    if (createNewCodec)
                    {
                        remoteCodec = remoteFmtpOffer != null ? codecFactory.CreateCodec(remoteFmtpOffer) : codecFactory.CreateCodec();
                    }

                    if (remoteCodec != null && remoteDynamicPayloadTypes.ContainsKey(remotePayloadType) == false)
                    {
                        remoteDynamicPayloadTypes.Add(remotePayloadType, remoteCodec);
                    }

                    // One entry is added per filtered codec, so duplicates of the same remote
                    // payload type stay in the list.
                    defaultPayloadTypes.Add(codecInfo.RemoteCodecPayloadType);
                }

                // The new strategy replaces the channel's earlier one, so payload numbers the
                // remote side dropped are no longer mapped.
                ChannelMediaStrategy mediaStrategy = new ChannelMediaStrategy(mediaChannel.ChannelID, mediaChannel.MediaType, localDynamicPayloadTypes, remoteDynamicPayloadTypes, null);
                newMediaStrategies.Add(mediaChannel.ChannelID, mediaStrategy);
                mediaChannel.SetMediaStrategy(mediaStrategy);
                // The session-wide strategy is updated by channel ID. The next UpdateCodecs call
                // looks up reusable codecs here.
                this.MediaStrategy.AddOrUpdateChannel(mediaChannel.ChannelID, mediaStrategy);
                mediaChannel.SetDefaultPayloadTypes(defaultPayloadTypes);
            }
        }
    }
}
