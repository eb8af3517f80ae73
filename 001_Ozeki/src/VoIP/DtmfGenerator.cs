using Ozeki.Common;
using Ozeki.Media;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Makes and finds keypad tones in 8000 Hz 16-bit mono PCM. Each tone is the sum of a row
    /// frequency (697, 770, 852, 941 Hz) and a column frequency (1209, 1336, 1477, 1633 Hz).
    /// </summary>
    public class DtmfGenerator
    {
        private static readonly int[] RowFrequencies = { 697, 770, 852, 941 };
        private static readonly int[] ColumnFrequencies = { 1209, 1336, 1477, 1633 };

        /// <summary>
        /// Row and column of each event: 1 2 3 A / 4 5 6 B / 7 8 9 C / * 0 # D.
        /// </summary>
        private static readonly DtmfNamedEvents[,] Keypad =
        {
            { DtmfNamedEvents.Dtmf1, DtmfNamedEvents.Dtmf2, DtmfNamedEvents.Dtmf3, DtmfNamedEvents.DtmfA },
            { DtmfNamedEvents.Dtmf4, DtmfNamedEvents.Dtmf5, DtmfNamedEvents.Dtmf6, DtmfNamedEvents.DtmfB },
            { DtmfNamedEvents.Dtmf7, DtmfNamedEvents.Dtmf8, DtmfNamedEvents.Dtmf9, DtmfNamedEvents.DtmfC },
            { DtmfNamedEvents.DtmfStar, DtmfNamedEvents.Dtmf0, DtmfNamedEvents.DtmfHashMark, DtmfNamedEvents.DtmfD },
        };

        /// <summary>
        /// Smallest level of each of the two tones, as the fraction of full scale that
        /// FrequencyAnalizator gives (about -40 dBFS).
        /// </summary>
        private const float MinimumLevel = 0.01f;

        private readonly FrequencyGenerator _row;
        private readonly FrequencyGenerator _column;

        public DtmfGenerator(DtmfNamedEvents dtmfEvent)
        {
            for (int row = 0; row < 4; row++)
            {
                for (int column = 0; column < 4; column++)
                {
                    if (Keypad[row, column] == dtmfEvent)
                    {
                        _row = new FrequencyGenerator(RowFrequencies[row]);
                        _column = new FrequencyGenerator(ColumnFrequencies[column]);
                    }
                }
            }
        }

        /// <summary>
        /// The next duration milliseconds of the tone; consecutive calls continue the waves without
        /// a jump. Each of the two frequencies has the FrequencyGenerator volume (0-100), so 20
        /// gives two waves of amplitude 3200.
        /// </summary>
        public byte[] Generate(int duration, int volume)
        {
            short[] row = _row.Generate(duration, volume);
            short[] column = _column.Generate(duration, volume);
            var samples = new short[row.Length];
            for (int i = 0; i < samples.Length; i++)
                samples[i] = (short)(row[i] + column[i]);
            return samples.ToByteArray();
        }

        /// <summary>
        /// True if the block holds a keypad tone: the strongest row and the strongest column
        /// frequency both reach MinimumLevel and each is at least twice as strong as any other
        /// frequency of its group.
        /// </summary>
        public static bool Detect(byte[] data, out DtmfNamedEvents? namedEvent, int sampleRate)
        {
            namedEvent = null;
            int row = Strongest(RowFrequencies, data, sampleRate);
            int column = Strongest(ColumnFrequencies, data, sampleRate);
            if (row < 0 || column < 0)
                return false;
            namedEvent = Keypad[row, column];
            return true;
        }

        /// <summary>
        /// Index of the frequency that stands out of the group, or -1.
        /// </summary>
        private static int Strongest(int[] frequencies, byte[] data, int sampleRate)
        {
            int best = -1;
            float bestLevel = 0;
            float secondLevel = 0;
            for (int i = 0; i < frequencies.Length; i++)
            {
                float level = FrequencyAnalizator.GoertzelMag(frequencies[i], sampleRate, data);
                if (level > bestLevel)
                {
                    secondLevel = bestLevel;
                    bestLevel = level;
                    best = i;
                }
                else if (level > secondLevel)
                {
                    secondLevel = level;
                }
            }
            if (bestLevel < MinimumLevel || bestLevel < 2 * secondLevel)
                return -1;
            return best;
        }
    }
}
