namespace Ozeki.Media
{

    /// <summary>
    /// GenericAudioSender: a class that provides you with very simple functionality. The simplest way to send audio data.
    /// </summary>
    /// <example>The code below demonstrates how to use the GenericAudioSender:
    /// <code language="C#">
    /// using Ozeki.Media;
    /// namespace C_Simple_VoIP_GSM_Send_G729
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
    ///             GenericAudioSender sender1 = new GenericAudioSender();
    ///             AudioData packettosend = new AudioData();
    ///             sender1.Send(packettosend);
    ///         }
    ///     }
    /// }
    /// </code>	 
    /// </example>
    public class GenericAudioSender : AudioSender
    {
        /// <summary>
        /// Reports a default AudioFormat. Data passed to Send is not checked against it.
        /// </summary>
        public override AudioFormat GetAudioFormat()
        {
            return new AudioFormat();
        }

        /// <summary>
        /// Send audio data.
        /// </summary>
        /// <param name="data">VoIP audio data</param>
        public void Send(AudioData data)
        {
            // Sends the packet exactly as given.
            SendMediaData(data);
        }
    }
}
