using System;

namespace Ozeki.Media
{
    /// <summary>
    /// GenericVideoReceiver: a class that provides you with very simple functionality. It can receive video data.
    /// <code language="C#">
    /// using Ozeki.Media;
    /// namespace C_Simple_VoIP_GSM_Receive_G729
    /// {
    ///     class Program: OzApp
    ///     {
    ///         static void Main(string[] args)
    ///         {
    ///             new Program().Run();
    ///         }
    /// 
    ///         protected override void Run()
    ///         {
    ///             GenericVideoReceiver receiver1 = new GenericVideoReceiver();
    ///             receiver1.DataReceived += receiver1_DataReceived;
    ///         }
    ///         void receiver1_DataReceived(object sender, VideoData e)
    ///         {
    ///             Console.WriteLine("Packet is received! " + e.TimeStamp);
    ///         }
    ///     }
    /// }
    /// </code> 
    /// </summary>
    public class GenericVideoReceiver : VideoReceiver
    {

        /// <summary>
        /// VideoType.None is the only receive format registered.
        /// </summary>
        public GenericVideoReceiver()
        {
            // no specified format if it is generic receiver
            SetReceiveFormats(new[] { new VideoFormat(VideoType.None) });
        }

        /// <summary>
        /// Occurs when video data is received.
        /// </summary>
        public event EventHandler<VideoData> DataReceived;

        /// <summary>
        /// Raises the DataReceived event.
        /// </summary>
        /// <param name="sender">The object that sent the video data.</param>
        /// <param name="data">The received video data.</param>
        protected override void OnDataReceived(object sender, VideoData data)
        {
            // The handler is copied to a local so a concurrent unsubscribe cannot null it. The
            // event reports this receiver as sender.
            var handler = DataReceived;
            if (handler != null)
                handler(this, data);
        }
    }
}
