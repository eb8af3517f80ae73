using System;
using System.Collections.Generic;

namespace Ozeki.Media
{
    /// <summary>
    /// Video formats an H.264 receiver accepts, from the limits of its level (H.264 Annex A,
    /// Table A-1) and the fmtp parameters of RFC 6184.
    /// </summary>
    public static class H264VideoFormat
    {
        /// <summary>
        /// level_idc, max macroblocks per second, max frame size in macroblocks.
        /// </summary>
        private static readonly int[,] Levels =
        {
            { 10, 1485, 99 }, { 11, 3000, 396 }, { 12, 6000, 396 }, { 13, 11880, 396 },
            { 20, 11880, 396 }, { 21, 19800, 792 }, { 22, 20250, 1620 },
            { 30, 40500, 1620 }, { 31, 108000, 3600 }, { 32, 216000, 5120 },
            { 40, 245760, 8192 }, { 41, 245760, 8192 }, { 42, 522240, 8704 },
            { 50, 589824, 22080 }, { 51, 983040, 36864 }, { 52, 2073600, 36864 },
        };

        private static readonly OzResolution[] Sizes =
        {
            new OzResolution(176, 144), new OzResolution(320, 240), new OzResolution(352, 288),
            new OzResolution(640, 480), new OzResolution(704, 576), new OzResolution(1280, 720),
            new OzResolution(1920, 1080),
        };

        /// <summary>
        /// Every size of Sizes whose frame fits the level, at the highest frame rate the level's
        /// macroblock rate allows, at most maxFr (30 when 0). A level of 0 or one below level 1 is
        /// level 1 (the RFC 6184 default 42000a); a larger max-mbps raises the macroblock rate. The
        /// profile and max-br limit the bit stream, not the frame, so they do not change the list.
        /// With VideoQuality.FULL only the largest size is given.
        /// </summary>
        public static List<VideoFormat> GetSupportedVideoFormats(H264Profile profile, int level, int maxBr, int maxFr, int maxMbps, VideoQuality quality)
        {
            int row = 0;
            for (int i = 0; i < Levels.GetLength(0); i++)
            {
                if (Levels[i, 0] <= level)
                    row = i;
            }
            int mbps = Math.Max(Levels[row, 1], maxMbps);
            int maxFs = Levels[row, 2];
            int frameRateLimit = maxFr > 0 ? maxFr : 30;

            var result = new List<VideoFormat>();
            foreach (var size in Sizes)
            {
                int macroblocks = ((size.Width + 15) / 16) * ((size.Height + 15) / 16);
                if (macroblocks > maxFs)
                    continue;
                int frameRate = Math.Min(frameRateLimit, mbps / macroblocks);
                if (frameRate < 1)
                    continue;
                result.Add(new VideoFormat(VideoType.H264, frameRate, size, OzPixelFormat.I420));
            }

            if (quality == VideoQuality.FULL && result.Count > 1)
                result.RemoveRange(0, result.Count - 1);
            return result;
        }
    }
}
