using System;
using System.ComponentModel;

namespace Ozeki.Media
{
    /// <summary>
    /// Equality and hashing use only the upper-cased name, the sample rate and the channel count.
    /// Descriptions that differ only in payload type, bitrate, ptime, media type or FMTP are equal.
    /// </summary>
    public class CodecDescription : IEquatable<CodecDescription>
    {
        /// <summary>
        /// Codec Payload Type structure
        /// </summary>
        public int CodecPayloadType { get; set; }

        /// <summary>
        /// Readonly Codec Type
        /// </summary>
        public CodecPayloadType CodecType { get; private set; }

        /// <summary>
        /// Readonly Name
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Readonly Timestamp Clock Rate
        /// </summary>
        public int SampleRate { get; private set; }

        /// <summary>
        /// Readonly Encoded audio channels (1-8)
        /// </summary>
        public int Channels { get; private set; }

        /// <summary>
        /// Readonly Bitrate in bits/sec
        /// </summary>
        public int Bitrate { get; private set; }

        /// <summary>
        /// Readonly Average packetization time
        /// </summary>
        public int PacketizationTime { get; private set; }

        /// <summary>
        /// Readonly Given MediaType of a Track
        /// </summary>
        public MediaType MediaType { get; private set; }

        /// <summary>
        /// Readonly Encoding paramaeters like frame CRC, VBR
        /// </summary>
        public string EncodingParameters { get; private set; }

        /// <summary>
        /// Readonly Format Parameters string (i.e. FMTP)
        /// </summary>
        public string FMTP { get; private set; }

        /// <summary>
        /// Readonly Initialization of CodecDescription.
        /// </summary>
        /// <param name="cpt">Codec payload structure.</param>
        /// <param name="name">Name of Track's MediaType.</param>
        /// <param name="sampleRate">Timestamp Clock Rate.</param>
        /// <param name="channels">Encoded audio channels (1-8).</param>
        /// <param name="mediaType">Given MediaType of a Track.</param>
        /// <param name="bitrate">Bitrate in bits/sec.</param>
        /// <param name="packetizationTime">Average packetization time.</param>
        /// <param name="encodingParams">Encoding paramaeters like frame CRC, VBR.</param>
        /// <param name="fmtp">Format Parameters string (i.e. FMTP)</param>
        public CodecDescription(int cpt,
                                String name,
                                int sampleRate,
                                int channels,
                                MediaType mediaType,
                                int bitrate = 0,
                                int packetizationTime = 0,
                                String encodingParams = null,
                                String fmtp = null)
        {
            // CodecPayloadType alone has a public setter. It is not part of equality, so changing
            // it does not disturb hashing.
            this.CodecPayloadType = cpt;
            this.Name = name;
            this.SampleRate = sampleRate;
            this.Channels = channels;
            this.EncodingParameters = encodingParams;
            this.MediaType = mediaType;
            this.Bitrate = bitrate;
            this.PacketizationTime = packetizationTime;
            this.FMTP = fmtp;
            // Derived once from the name and sample rate. It stays fixed because both have private
            // setters.
            CodecType = CodecPayloadTypeEx.FromCodecName(name, sampleRate);
        }

        /// <summary>
        /// Makes the CodecDescription class equatable.
        /// </summary>
        /// <param name="other">Compareable object of Codec Description class.</param>
        /// <returns>Returns a boolean about the equation.</returns>
        public bool Equals(CodecDescription other)
        {
            // The name comparison ignores case through culture-sensitive ToUpper. A null Name or a
            // null other throws here.
            return (Name.ToUpper() == other.Name.ToUpper() && SampleRate == other.SampleRate && Channels == other.Channels);
        }

        /// <summary>
        /// Makes the instance equatable.
        /// </summary>
        /// <param name="obj">The compareable object.</param>
        /// <returns>Returns a boolean about the equation.</returns>
        public override bool Equals(object obj)
        {
            CodecDescription objAsCodecDescription = obj as CodecDescription;
            if (objAsCodecDescription == null)
                return false;
            // Any non-CodecDescription argument, null included, returns false before the typed
            // comparison runs.
            return Equals(objAsCodecDescription);
        }

        public override int GetHashCode()
        {
            // Uses the same three fields as Equals, so equal descriptions always hash alike.
            return Name.ToUpper().GetHashCode() + SampleRate.GetHashCode() + Channels.GetHashCode();
        }

        public override string ToString()
        {
            // Payload type 8 with name PCMA gives "8 PCMA".
            return this.CodecPayloadType + " " + this.Name;
        }
    }
}
