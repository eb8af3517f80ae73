/*
 * Event arguments that carry one captured frame's bytes, its resolution and its timestamp. The
 * constructor sets all three, and they are read-only afterwards.
 */
using System;

namespace Ozeki.Droid
{
    public class OzAndroidVideoData : EventArgs
    {
        public byte[] Data { get; private set; }
        public OzResolution Resolution { get; private set; }
        public long Timestamp { get; private set; }

        public OzAndroidVideoData(byte[] data, OzResolution resolution, long timestamp)
        {
            Data = data;
            Resolution = resolution;
            Timestamp = timestamp;
        }
    }
}
