namespace Ozeki.VoIP
{
    /// <summary>
    /// The first member is 0, so an unset mode selects it.
    /// </summary>
    public enum CallLimitMode
    {
        /// <summary>
        /// Ozeki Demo speech used to notify the user about the expiring testing time
        /// </summary>
        OzekiDemoSpeech,

        /// <summary>
        /// Custom speaking input from the Application
        /// </summary>
        CustomTextToSpeech,

        /// <summary>
        /// Custom WAV file used for notifying user about the expiring testing time
        /// </summary>
        WavFile,

        /// <summary>
        /// The call is rejected after the testing time expires
        /// </summary>
        RejectCall
    }
}
