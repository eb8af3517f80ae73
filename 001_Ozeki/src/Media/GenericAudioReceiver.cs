using System;

namespace Ozeki.Media
{
    /// <summary>
    /// GenericAudioReceiver: a class that provides you with very simple functionality. It can receive audio data.
    /// </summary>
    /// <example>The code below demonstrates how to use the GenericAudioReceiver:
    /// <code language="C#">
    /// using System;
    /// using System.Net;
    /// using System.Collections.Generic;
    /// using System.Linq;
    /// using System.Threading;
    /// using System.Threading.Tasks;
    /// using System.Net.Sockets;
    /// using Ozeki.Media;
    /// 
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
    ///             GenericAudioReceiver receiver1 = new GenericAudioReceiver(new AudioFormat(8000, 1, 16, 20));
    ///             receiver1.DataReceived += receiver1_DataReceived;
    ///         }
    /// 
    ///         void receiver1_DataReceived(object sender, AudioData e)
    ///         {
    ///             Console.WriteLine("Packet is received! " + e.Timestamp);
    ///         }
    ///     }
    /// }
    /// </code>	 
    /// </example>
    public class GenericAudioReceiver : AudioReceiver
    {

        /// <summary>
        /// Initializes a GenericAudioReceiver component with the specified audio format.
        /// </summary>
        /// <param name="format">The AudioFormat object specifiing the expected audio format. Must not contain undefined values.</param>
        public GenericAudioReceiver(AudioFormat format)
        {
            // The given format is the only one registered for receiving, so it has to be fully
            // specified.
            SetReceiveFormats(new[] { format });
        }

        /// <summary>
        /// Occurs when audio data is received.
        /// </summary>
        public event EventHandler<AudioData> DataReceived;

        /// <summary>
        /// Raises the DataReceived event.
        /// </summary>
        /// <param name="sender">The object that sent the audio data.</param>
        /// <param name="data">The received audio data.</param>
        protected override void OnDataReceived(object sender, AudioData data)
        {
              // The handler is copied to a local, so an unsubscribe on another thread between the
              // check and the call cannot leave it null. The event reports this receiver as
              // sender, not the original source.
              var handler = DataReceived;
              if (handler != null) 
                handler(this, data);
        }
    }
}
