/*
 * Immutable video settings: frame width, height and frame rate, given once in the constructor and
 * only readable afterwards.
 */
namespace Ozeki.Media
{
    public class VideoCodecConfig
    {
        public int Width { get; private set; }

        public int Height { get; private set; }

        public double FrameRate { get; private set; }

        public VideoCodecConfig(int width, int height, double frameRate)
        {
            Width = width;
            Height = height;
            FrameRate = frameRate;
        }
    }
}
