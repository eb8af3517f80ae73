/*
 * Extension and static helpers that reshape session media descriptions into lookup tables and
 * match local codecs against a remote side. AsCodecDescriptionDictionary flattens every channel's
 * codecs into one dictionary keyed by media type, payload type and port. The two Filter methods
 * take such a remote table and a local table and pair their entries. A pair is kept when the local
 * codec's description equals the remote value. Each result key nests the remote key and the local
 * key, so the caller can tell which remote entry each local codec or factory answers.
 */
using System;
using System.Collections.Generic;
using Ozeki.VoIP;
using Ozeki.Common;

namespace Ozeki.Media
{
    [Obsolete("Ez mar nincs hasznalva sehol, a muveszien kialakitott metodus szignaturak miatt meg meghagyjuk")]
    public static class CodecUtils
    {
        /// <summary>
        /// Walks channels in order and keeps the first codec seen for each (media type, payload
        /// type, port) key. For example, if two channels of the same type on the same port both
        /// list payload type 0, only the codec from the earlier channel is stored.
        /// </summary>
        public static Dictionary<OzTuple<MediaType, int, int>, CodecDescription> AsCodecDescriptionDictionary(this MediaDescription descrition)
        {
            var dict = new Dictionary<OzTuple<MediaType, int, int>, CodecDescription>();
            foreach (var item in descrition.MediaChannels)
            {
                foreach (var codec in item.SupportedCodecs)
                {
                    var key = new OzTuple<MediaType, int, int>(item.MediaType, codec.CodecPayloadType, item.Port);
                    if (!dict.ContainsKey(key))
                    {
                        dict.Add(key, codec);
                    }

                }
            }
            return dict;
        }

        /// <summary>
        /// Returns a new list holding the channels whose MediaType matches, in their original
        /// order; it is empty when none match.
        /// </summary>
        public static IEnumerable<MediaChannelDescription> GetMediaChannelDescriptions(this MediaDescription description, MediaType mediaType)
        {
            var list = new List<MediaChannelDescription>();
            foreach (var item in description.MediaChannels)
            {
                if (item.MediaType == mediaType)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        /// <summary>
        /// A connection listed on the matching channel takes precedence over the session-level
        /// Connection. Only the first channel with the same media type and port is considered. Null
        /// is returned when no channel matches.
        /// </summary>
        public static string GetConnectionAddress(this MediaDescription description, MediaType mediaType, int port)
        {
            string connection = null;
            if (description.Connection != null)
            {
                connection = description.Connection;
            }
            foreach (var channel in description.MediaChannels)
            {
                if (channel.MediaType == mediaType && channel.Port == port)
                {
                    if (channel.Connections != null && channel.Connections.Count > 0)
                    {
                        return channel.Connections[0];
                    }
                    return connection;
                }
            }
            return null;
        }

        /// <summary>
        /// Compares every local codec with every remote entry, so one local codec can appear
        /// several times, once under each remote key it matches.
        /// </summary>
        public static Dictionary<OzTuple<OzTuple<VoIPMediaType, int, int>, OzTuple<VoIPMediaType, int>>, ICodec> FilterAvailableCodecs(Dictionary<OzTuple<VoIPMediaType, int>, ICodec> localCodecs, Dictionary<OzTuple<VoIPMediaType, int, int>, CodecDescription> remoteDescriptions)
        {
            var executableCodecs = new Dictionary<OzTuple<OzTuple<VoIPMediaType, int, int>, OzTuple<VoIPMediaType, int>>, ICodec>();
            foreach (var item in localCodecs)
            {
                // The local codec is converted to a description once, before the inner loop, so
                // that Equals compares like with like against the remote values.
                CodecDescription desc = CodecExtension.AsCodecDescription(item.Value);

                foreach (var remoteCodec in remoteDescriptions)
                {
                    if (desc.Equals(remoteCodec.Value))
                    {
                        var newkey = new OzTuple<OzTuple<VoIPMediaType, int, int>, OzTuple<VoIPMediaType, int>>(remoteCodec.Key, item.Key);
                        executableCodecs.Add(newkey, item.Value);
                    }

                }
            }
            return executableCodecs;
        }

        /// <summary>
        /// Same pairing as FilterAvailableCodecs, but the local side is a codec factory whose
        /// description comes from CreateDescription.
        /// </summary>
        public static Dictionary<OzTuple<OzTuple<VoIPMediaType, int, int>, OzTuple<VoIPMediaType, int>>, ICodecFactory> FilterAvailableCodecFactories(Dictionary<OzTuple<VoIPMediaType, int>, ICodecFactory> localCodecFactory, Dictionary<OzTuple<VoIPMediaType, int, int>, CodecDescription> remoteDescriptions)
        {
            var supportedCodecFactories = new Dictionary<OzTuple<OzTuple<VoIPMediaType, int, int>, OzTuple<VoIPMediaType, int>>, ICodecFactory>();
            foreach (var item in localCodecFactory)
            {
                CodecDescription desc = item.Value.CreateDescription();

                foreach (var remoteCodec in remoteDescriptions)
                {
                    if (desc.Equals(remoteCodec.Value))
                    {
                        var newkey = new OzTuple<OzTuple<VoIPMediaType, int, int>, OzTuple<VoIPMediaType, int>>(remoteCodec.Key, item.Key);
                        supportedCodecFactories.Add(newkey, item.Value);
                    }

                }
            }
            return supportedCodecFactories;
        }
    }
}
