namespace Ozeki.Media
{
    /// <summary>
    /// GenericVideoSender: a class that provides you with very simple functionality. The simplest way to send video data.
    /// </summary>
    public class GenericVideoSender : VideoSender
    {

        /// <summary>
        /// Send video data.
        /// </summary>
        /// <param name="data">video data</param>
        public void SendData(VideoData data)
        {
            // Sends the packet exactly as given, with no format check.
            SendMediaData(data);
        }
    }
}
