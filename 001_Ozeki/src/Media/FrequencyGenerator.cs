/*
 * Generates a sine tone as 16-bit samples at 8000 samples per second. lastTime carries the time
 * across calls, so consecutive blocks continue the waveform without a phase jump.
 */
using System;

namespace Ozeki.Media
{
    public class FrequencyGenerator
    {
        double lastTime;
        int frequency;
        /// <summary>
        /// One sample period at 8000 samples per second.
        /// </summary>
        double timeInc = 0.000125; // 8000

        public FrequencyGenerator(int frequency)
        {
            this.frequency = frequency;
        }
        public short[] Generate(int duration, int volume = 50)
        {
            //8000 / (1000 / 20) = 160
            var outCount = (int)(8000 / (1000 / (double)duration));

            // The amplitude scales linearly with volume: volume 50 gives 8000 and volume 100 gives
            // 16000.
            double Volume = volume * 100 * 1.6;

            var result = new short[outCount];
            var time = lastTime;
            for (var i = 0; i < result.Length; i++)
            {
                // Time advances before each sample, so the first sample of the first block is at
                // 1/8000 s rather than zero.
                time += timeInc;
                var value = (short)(Volume * Math.Sin(time * frequency * 2 * Math.PI));
                result[i] = value;
            }

            this.lastTime = time;

            return result;
        }
    }
}
