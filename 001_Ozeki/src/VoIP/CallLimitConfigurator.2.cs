/*
 * Plain settings holder for the call-limit mode, custom speech text and custom WAV file path, with
 * no validation.
 */
namespace Ozeki.VoIP
{
    internal class CallLimitConfigurator : ICallLimitConfigurator
    {
        public CallLimitMode MaxCallLimitMode
        {
            get;
            set;
        }
        
        public string CustomSpeechText
        {
            get;
            set;
        }

        public string CustomWavFilePath
        {
            get;
            set;
        }
    }
}
