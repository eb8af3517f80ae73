using System;

namespace Ozeki.Media
{
    /// <summary>
    /// Writes Text (and the date and time, with EnableDateTime) on the frames it gets at X, Y, and
    /// sends them on.
    /// </summary>
    public abstract class TextOverlayBase : VideoHandler
    {
        private int _frameWidth, _frameHeight;

        public string Text { get; set; }

        public bool EnableDateTime { get; set; }

        public int X { get; set; }

        public int Y { get; set; }

        public override void OnDataReceived(object sender, VideoData data)
        {
            _frameWidth = data.Format.Width;
            _frameHeight = data.Format.Height;
            SendData(ProcessWithPosition(data));
        }

        /// <summary>
        /// Moves X and Y left and up as far as a text box of the size needs to fit in the frame.
        /// </summary>
        protected void SetPosition(OzSizeF textSize)
        {
            X = Math.Max(0, Math.Min(X, _frameWidth - (int)Math.Ceiling(textSize.Width)));
            Y = Math.Max(0, Math.Min(Y, _frameHeight - (int)Math.Ceiling(textSize.Height)));
        }

        protected abstract VideoData ProcessWithPosition(VideoData data);
    }
}
