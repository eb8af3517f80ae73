/*
 * Measures how strong a single frequency is in a block of audio bytes, using the Goertzel
 * recurrence for one DFT bin, and returns the bin's magnitude.
 */
using System;

namespace Ozeki.Media
{
    public class FrequencyAnalizator
    {
        public static float GoertzelMag(int frequency, int sampleRate, byte[] dataB)
        {
            var dataShort = Ozeki.Common.Converters.ToFloatArray(dataB);

            // The real and imaginary parts are divided by half the sample count.
            var N = dataShort.Length / 2f;

            // Work out the 1 DFT bin of interest.
            var floatN = (float)dataShort.Length;
            // Rounds to the nearest bin. For example, 160 samples, 1000 Hz and an 8000 Hz rate
            // give 0.5 + 20, which truncates to bin 20.
            var k = (int)(0.5 + ((floatN * frequency) / sampleRate));
            var omega = (float)(2.0 * Math.PI * k) / floatN;
            var sine = (float)Math.Sin(omega);
            var cosine = (float)Math.Cos(omega);
            var coeff = 2.0f * cosine;

            var q0 = 0.0f;
            var q1 = 0.0f;
            var q2 = 0.0f;

            // The basic Goertzel filter loop.
            for (int i = 0; i < dataShort.Length; i++)
            {
                // Each sample updates the two-term recurrence; only q1 and q2 from the last sample
                // feed the result.
                q0 = coeff * q1 - q2 + dataShort[i];
                q2 = q1;
                q1 = q0;
            }

            // calculate the real and imaginary results
            var real = (q1 - q2 * cosine) / N;
            var imag = q2 * sine / N;

            // compute the magnitude
            return (float)Math.Sqrt(real * real + imag * imag);
        }
    }
}
