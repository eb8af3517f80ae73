using System.Collections.Generic;

namespace Ozeki.Media
{
    public static class AudioTypeHelper
    {
        /// <summary>
        /// Returns the common supported audio types of two devices
        /// </summary>
        /// <param name="list1">Supported format of audio device 1</param>
        /// <param name="list2">Supported format of audio device 2</param>
        /// <returns>Returns common supported audio types of the 2 devices</returns>
        public static List<AudioType> GetCommonAudioTypes(this IEnumerable<AudioType> list1, IEnumerable<AudioType> list2)
        {
            var active = new List<AudioType>();
            // Keeps list1's order and keeps duplicates. A type listed twice in list1 and once in
            // list2 is returned twice. list2 is enumerated once per list1 item.
            foreach (AudioType type in list1)
            {
                foreach (AudioType type2 in list2)
                {
                    if (type == type2)
                    {
                        active.Add(type2);
                    }
                }
            }
            return active;
        }

        /// <summary>
        /// The audio type of an SDP codec name and clock rate, for example "PCMU" at 8000 Hz.
        /// </summary>
        public static AudioType FromCodecName(this string codecName, int sampleRate)
        {
            return CodecPayloadTypeEx.FromCodecName(codecName, sampleRate).ToAudioType();
        }
    }
}
