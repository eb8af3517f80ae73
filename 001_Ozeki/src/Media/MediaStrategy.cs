using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Ozeki.Media;

namespace Ozeki.Media
{
    /// <summary>
    /// Represents a media strategy for media session.
    /// </summary>
    public class MediaStrategy : IMediaStrategy, IMediaPacketTypeFactory
    {
        /// <summary>
        /// Channel strategies according to channel ID.
        /// </summary>
        ConcurrentDictionary<int, ChannelMediaStrategy> _channelStrategies;

        /// <summary>
        /// Initializes a new instance of the <see cref="MediaStrategy"/> class.
        /// </summary>
        public MediaStrategy()
        {
            _channelStrategies = new ConcurrentDictionary<int, ChannelMediaStrategy>();
        }

        public void AddOrUpdateChannel(int channelId, ChannelMediaStrategy mediaStrategy)
        {
            // A later strategy for the same channel replaces the earlier one outright.
            _channelStrategies.AddOrUpdate(channelId, mediaStrategy, (c, m) => mediaStrategy);
        }

        public void Reset()
        {

        }

        /// <summary>
		/// Gets a remote codec by specified channel and payloadtype.
		/// </summary>
		/// <param name="channelId">ID of the channel from which we want a codec.</param>
		/// <param name="payloadType">The payload type.</param>
		public ICodec GetRemoteCodec(int channelId, int payloadType)
        {
            ChannelMediaStrategy channelStrategy;
            if (_channelStrategies.TryGetValue(channelId, out channelStrategy) == false) return null;
            return channelStrategy.GetRemoteCodec(payloadType);
        }

        /// <summary>
        /// Gets a local codec by specified channel and payloadtype.
        /// </summary>
        /// <param name="channelId">ID of the channel from which we want a codec.</param>
        /// <param name="payloadType">The payload type.</param>
        public ICodec GetLocalCodec(int channelId, int payloadType)
        {
            ChannelMediaStrategy channelStrategy;
            if (_channelStrategies.TryGetValue(channelId, out channelStrategy) == false) return null;
            return channelStrategy.GetLocalCodec(payloadType);
        }

        /// <summary>
        /// Gets all codec descriptions from this strategy.
        /// </summary>
        public IEnumerable<CodecDescription> GetCodecDescriptions()
        {
            List<CodecDescription> ret = new List<CodecDescription>();
            // The result follows the dictionary's enumeration order, which does not follow channel
            // order.
            foreach (var channelStrategy in _channelStrategies.Values)
            {
                ret.AddRange(channelStrategy.GetCodecDescriptions());
            }
            return ret;
        }

        /// <summary>
        /// Creates a local Mediapackettype by channelId and payloadtype.
        /// </summary>
        /// <param name="channelId">ID of the channel from which we want a codec.</param>
        /// <param name="payloadType">The payload type.</param>
        public MediaPacketType CreateMediaPacketType(int channelId, int payloadType)
        {
            ChannelMediaStrategy channelStrategy;
            if (_channelStrategies.TryGetValue(channelId, out channelStrategy) == false) return MediaPacketType.Unknown;
            return channelStrategy.CreateLocalMediaPacketType(payloadType);
        }

        /// <summary>
        /// Gets an <c>AudioFormat</c> object from the strategy.
        /// </summary>
        /// <returns>AudioFormat according to the payload type</returns>
        public AudioFormat GetAudioFormat(int payloadType)
        {
            // Payload types are searched across all channels. If two channels share a number,
            // which one wins is undefined.
            foreach (var channelStrategyKvp in _channelStrategies)
            {
                AudioFormat af = channelStrategyKvp.Value.GetAudioFormat(payloadType);
                if(af != null) return af;
            }
            return null;
        }
    }
}
