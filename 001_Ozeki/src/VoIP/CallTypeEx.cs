/*
 * Converts between a CallType and the list of media types it implies, in both directions.
 */
namespace Ozeki.VoIP
{
    using Ozeki.Media;
    using System.Collections.Generic;

    public static class CallTypeEx
    {
        /// <summary>
        /// Voice alone gives Audio, Video alone gives Video, and both give AudioVideo. An empty
        /// sequence, or one with neither type, falls back to Audio. A null argument throws when
        /// enumerated. Example: [Video, Voice] yields AudioVideo.
        /// </summary>
        public static CallType ToCallType(IEnumerable<MediaType> mediaType)
        {
            bool flag = false;
            bool flag2 = false;
            foreach (MediaType type in mediaType)
            {
                if (type == MediaType.Voice)
                {
                    flag = true;
                }
                if (type == MediaType.Video)
                {
                    flag2 = true;
                }
            }
            if (flag && !flag2)
            {
                return CallType.Audio;
            }
            if (flag2 && !flag)
            {
                return CallType.Video;
            }
            if (flag && flag2)
            {
                return CallType.AudioVideo;
            }
            return CallType.Audio;
        }

        /// <summary>
        /// This is the inverse of ToCallType for the three known values, so a round trip returns
        /// the same CallType. Any other value yields an empty list.
        /// </summary>
        public static List<MediaType> ToMediaTypeList(CallType callType)
        {
            List<MediaType> list = new List<MediaType>();
            switch (callType)
            {
                case CallType.Audio:
                    list.Add(MediaType.Voice);
                    break;

                case CallType.Video:
                    list.Add(MediaType.Video);
                    break;

                case CallType.AudioVideo:
                    list.Add(MediaType.Voice);
                    list.Add(MediaType.Video);
                    break;

                default:
                    break;
            }
            return list;
        }
    }
}
