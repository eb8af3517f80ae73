using System;
using Ozeki.Media;

namespace Ozeki.Media
{
    /// <summary>
    /// G.711 A-law codec built on lookup tables. The instance is also its own factory, so every
    /// CreateCodec call returns this same object.
    /// </summary>
    public class CodecG711ALaw :  ICodec, ICodecFactory
    {
        /// 
        /// Map for A-law to Linear PCM conversion
        /// 
        private short[] aLawToPcmMap;

        private byte[] pcmToALawMap;

        private const int MAX = 0x7fff;

        public CodecG711ALaw()
        {
            // There is one entry per 16-bit pattern. Masking the signed sample with 0xffff indexes
            // it the same way Encode rebuilds a little-endian pair, so -1 lands at 0xFFFF.
            pcmToALawMap = new byte[1 << 16];
            // Fill encoding table
            for (int i = Int16.MinValue; i <= Int16.MaxValue; i++)
            {
                pcmToALawMap[i & 0xffff] = Enc(i);
            }

            // Fill decoding table
            aLawToPcmMap = new Int16[256];
            for (int i = 0; i < aLawToPcmMap.Length; i++)
            {
                aLawToPcmMap[i] = Dec((byte) i);
            }
        }

        /// 
        /// Encode a 16 bit linear PCM stream to a 8 bit A-law stream.
        /// Every two sequential 8bit samples from the 16bit (2 byte) samples are converted to one byte
        /// so the resulting byte array is half the length than the input.
        /// 
        /// Array of 16bit samples to be converted to A-Law
        /// input bytes converted to A-law.
        public byte[] Encode(byte[] data)
        {
            // Input is 16-bit little-endian. An odd trailing byte is dropped, so 320 bytes give
            // 160 A-law bytes.
            var receivedDataLength = data.Length/2;

            var internalme = new byte[receivedDataLength];

            for (int i = 0; i < receivedDataLength; i++)
            {
                internalme[i] = pcmToALawMap[(data[2*i + 1] << 8 | (data[2*i] & 0xFF)) & 0xffff];
            }

            return internalme;
        }

        /// 
        /// Decodes A-law data to 16 bit linear PCM.
        /// 
        /// Data array to be decoded.
        /// The decoded data.
        public byte[] Decode(byte[] data)
        {
            // Each A-law byte becomes a little-endian 16-bit sample, doubling the length.
            var dataLength = data.Length;
            var pcmdData = new byte[dataLength*2];

            for (int i = 0; i < dataLength; i++)
            {
                pcmdData[2*i] = (byte) (aLawToPcmMap[data[i]] & 0xFF);
                pcmdData[2*i + 1] = (byte) (aLawToPcmMap[data[i]] >> 8);
            }

            return pcmdData;
        }

        /// 
        /// Converts a 16 bit linear PCM sample to 8 bit A-law. Calculates the sample from a logarithmic equation
        /// and gives a estimation of the original 16bit number.
        /// 
        /// The 16 bit NLP sample.
        /// The 8 bit A-law sample.
        private static byte Enc(int pcm)
        {
            // This gives 0x80 for negative samples, which is the sign bit of the output byte.
            int sign = (pcm & 0x8000) >> 8;

            if (sign != 0)
            {
                pcm = -pcm;
            }

            // Negating -32768 gives 32768, which is clamped here to 32767.
            if (pcm > MAX)
            {
                pcm = MAX;
            }

            int exponent = 7;

            int indexPower;
            // The loop finds the highest set bit at or below 0x4000. Small values stop at exponent
            // 0.
            for (indexPower = 0x4000; (pcm & indexPower) == 0 && exponent > 0;
                 exponent--, indexPower >>= 1)
            {
            }

            // Exponent 0 is the linear segment and shifts by 4. Higher segments shift by
            // exponent+3, keeping 4 mantissa bits.
            var mantissa = (pcm >> ((exponent == 0) ? 4 : exponent + 3)) & 0x0f;

            var result = (sign | exponent << 4 | mantissa);

            // The result is XORed with 213 (0xD5) to invert alternate bits. A sample of 0 encodes
            // to 0xD5.
            return (byte) (((byte) result) ^ 213);
        }

        /// 
        /// Converts A-law NLP sample to Linear PCM sample.
        /// 
        /// The A-law sample that will be decompressed.
        /// The 16 bit PCM sample calculated from the logarithmic formula.
        private static short Dec(byte alaw)
        {
            // This undoes the 0xD5 XOR applied in Enc.
            alaw ^= 213;

            var sign = alaw & 0x80;
            var exponent = (alaw & 0x70) >> 4;
            var mantissa = alaw & 0x0F;

            // Shifting and adding 8 places the value at the middle of its quantisation step, so
            // 0xD5 decodes to 8 rather than 0.
            mantissa <<= 4;
            mantissa += 8;

            // Segments above 0 restore the implicit leading bit 0x100 before scaling.
            if (exponent != 0)
                mantissa += 256; // 0x100
            if (exponent > 1)
                mantissa <<= exponent - 1;

            return (short) (sign == 0 ? mantissa : -mantissa);
        }

        public string Description
        {
            get { return "G711 aLaw"; }
        }

        public int SampleRate
        {
            get { return 8000; }
        }

        public CodecPayloadType PayloadType
        {
            get { return CodecPayloadType.PCMA; }
        }

        public MediaType MediaType
        {
            get { return MediaType.Audio; }
        }

        public string EncodingName
        {
            get { return "PCMA"; }
        }

        public int Channels
        {
            get { return 1; }
        }

        public ICodec CreateCodec()
        {
            return this;
        }

        public ICodec CreateCodec(string fmtpString)
        {
            return this;
        }

        public CodecDescription CreateDescription()
        {
            return this.AsCodecDescription();
        }

        public MediaType GetMediaType()
        {
            return MediaType;
        }

        public string GetFmtpValue()
        {
            return null;
        }

        /// <summary>
        /// Frames are 20 ms, so 160 samples per packet at 8000 Hz.
        /// </summary>
        public int PacketizationTime
        {
            get { return 20; }
        }

        /// <summary>
        /// One byte per sample at 8000 Hz gives 64000 bits per second.
        /// </summary>
        public int Bitrate
        {
            get { return 8000*8; }
        }

        public string GetFmtp()
        {
            return null;
        }
    }
}
