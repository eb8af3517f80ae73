using System;

namespace Ozeki.Media
{
    public class VolumeControl
    {
        /// <summary>
        /// Gain has to be given in dB
        /// </summary>
        public double Decibel { get; set; }

        /// <summary>
        /// Returns a new array scaled by Decibel. The source is left unchanged.
        /// </summary>
        public short[] ModifyDb(short[] src)
        {
            var dest = new short[src.Length];

            // For example +6 dB gives about 1.995 and -6 dB gives about 0.501.
            var calcGain = Math.Pow(10, Decibel / 20.0f); // convert dB to a linear factor

            for (int x = 0; x < src.Length; ++x)
            {
                // scale all samples by the gain factor
                double sample = src[x] * calcGain;

                // clamp to the 16 bit range
                if (sample > 32767.0)
                    sample = 32767.0;
                if (sample < -32768.0)
                    sample = -32768.0;

                // Clamping is done first, so the cast cannot overflow. The cast truncates toward
                // zero.
                dest[x] = (short)sample;
            }

            return dest;
        }
    }
}
