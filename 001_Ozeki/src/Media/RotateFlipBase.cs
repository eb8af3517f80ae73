namespace Ozeki.Media
{
    /// <summary>
    /// Turns and mirrors the frames it gets as Rotate says, and sends them on (unchanged with None).
    /// </summary>
    public abstract class RotateFlipBase : VideoHandler
    {
        public OzRotateFlipType Rotate { get; set; }

        public override void OnDataReceived(object sender, VideoData data)
        {
            SendData(Rotate == OzRotateFlipType.None ? data : ProcessWithPosition(data));
        }

        protected abstract VideoData ProcessWithPosition(VideoData data);
    }
}
