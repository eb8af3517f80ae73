using System;
using System.Linq;

namespace Ozeki.Media
{
    /// <summary>
    /// G.711 u-law codec built on lookup tables. CreateCodec returns this same instance.
    /// </summary>
    public class CodecG711uLaw : ICodec, ICodecFactory
    {
        /// <summary>
        /// BIAS, 132, is added before encoding. MAX keeps the biased value within 15 bits, since
        /// 32635 + 132 = 32767.
        /// </summary>
        private const int BIAS = 0x84;
        private const int MAX = 32635;

        private readonly byte[] pcmTouLawMap;
        private readonly short[] muLawToPcmMap;

        public CodecG711uLaw()
        {
            // There is one entry per 16-bit pattern, indexed by the masked sample just as Encode
            // rebuilds it.
            pcmTouLawMap = new byte[1 << 16];
            //Fill pcm to mulaw conversion arrray
            for (int i = Int16.MinValue; i <= Int16.MaxValue; i++)
            {
                pcmTouLawMap[i & 0xffff] = Enc(i);
            }

            muLawToPcmMap = new short[256];
            for (byte i = 0; i < 0xFF; i++)
            {
                muLawToPcmMap[i] = Dec(i);
            }
        }

        /// <summary>
        /// Encode a 16 bit linear PCM stream to a 8 bit u-law stream.
        /// Every two sequential 8bit samples from the 16bit (2byte) samples are converted to one byte
        /// so the resulting bytearray is half the length than the input.
        /// </summary>
        /// <param name="data">
        /// Array of 16bit samples to be converted to u-Law
        /// </param>
        /// <returns>
        /// input bytes converted to u-law.
        /// </returns>
        public byte[] Encode(byte[] data)
        {
            // Input is 16-bit little-endian. An odd trailing byte is dropped.
            var receivedDataLength = data.Length / 2;

            var internalme = new byte[receivedDataLength];

            for (int i = 0; i < receivedDataLength; i++)
            {
                internalme[i] = pcmTouLawMap[(data[2 * i + 1] << 8 | (data[2 * i] & 0xFF)) & 0xffff];
            }

            return internalme;
        }

        /// <summary>
        /// Decodes u-law data to 16 bit linear PCM.
        /// </summary>
        /// <param name="data">
        /// Data array to be decoded.
        /// </param>
        /// <returns>
        /// The decoded data.
        /// </returns>
        public byte[] Decode(byte[] data)
        {
            var dataLength = data.Length;
            // Each u-law byte becomes a little-endian 16-bit sample.
            var pcmdData = new byte[dataLength * 2];

            for (int i = 0; i < dataLength; i++)
            {
                pcmdData[2 * i] = (byte)(muLawToPcmMap[data[i]] & 0xFF);
                pcmdData[2 * i + 1] = (byte)(muLawToPcmMap[data[i]] >> 8);
            }

            return pcmdData;
        }

        /// <summary>
        /// Converts 16 bit linear PCM sample to 8 bit u-law.
        /// </summary>
        /// <param name="pcm"> The 16 bit NLP sample.</param>
        /// <returns> The 8 bit u-law sample.</returns>
        private byte Enc(int pcm)
        {
            // This gives 0x80 for negative samples. -32768 negates to 32768 and is then clamped.
            int sign = (pcm & 0x8000) >> 8;
            if (sign != 0)
            {
                pcm = -pcm;
            }
            if (pcm > MAX)
            {
                pcm = MAX;
            }

            // After the bias the value is at least 132, so bit 0x80 or higher is always set and
            // the loop below ends by exponent 0.
            pcm += BIAS;

            int exponent = 7;

            // Each shift without a hit lowers the exponent. For a sample of 0 (132 after bias) it
            // stops at mask 0x80 with exponent 0.
            for (int indexMask = 0x4000;
                        (pcm & indexMask) == 0; indexMask >>= 1)
            {
                exponent--;
            }

            int mantissa = (pcm >> (exponent + 3)) & 0x0f;

            var result = (sign | (exponent << 4) | (mantissa));

            // All bits are inverted, so a sample of 0 encodes to 0xFF.
            return (byte)~result;
        }

        /// <summary>
        /// Converts u-law NLP sample to Linear PCM sample.
        /// </summary>
        ///
        /// <param name="mulaw">
        /// The u-law sample that will be decompressed.
        /// </param>
        ///
        /// <returns>
        /// The 16 bit PCM sample calculated from the logarithmic formula.
        /// </returns>
        private short Dec(byte mulaw)
        {
            // This undoes the inversion applied in Enc.
            mulaw = (byte)~mulaw;
            int sign = mulaw & 0x80;
            int exponent = (mulaw & 0x70) >> 4;
            int mantissa = mulaw & 0x0F;

            // Restores the leading bit and adds a half step, then scales and removes the bias. For
            // example 0xFF gives ((0x10<<1)+1)<<2 = 132, and 132 - 132 = 0.
            mantissa |= 0x10;
            mantissa <<= 1;
            mantissa += 1;
            mantissa <<= (exponent + 2);
            mantissa -= BIAS;

            return (short)(sign == 0 ? mantissa : -mantissa);
        }

        public string Description
        {
            get { return "G711 uLaw"; }
        }

        public int SampleRate
        {
            get { return 8000; }
        }

        public CodecPayloadType PayloadType
        {
            get { return CodecPayloadType.PCMU; }
        }

        public MediaType MediaType
        {
            get { return MediaType.Audio; }
        }

        public string EncodingName
        {
            get { return "PCMU"; }
        }

        public int Channels
        {
            get { return 1; }
        }

        /// <summary>
        /// Frames are 20 ms, so 160 samples per packet at 8000 Hz.
        /// </summary>
        public int PacketizationTime
        {
            get { return 20; }
        }

        public int Bitrate
        {
            get { return 8000 * 8; }
        }

        public string GetFmtp()
        {
            return null;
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
    }
}
