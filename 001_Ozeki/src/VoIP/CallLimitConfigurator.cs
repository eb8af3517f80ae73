/*
 * Settings holder for ICallLimitConfigurator with a CallLimitMode plus custom speech text and a
 * WAV file path, all plain properties without validation or defaults.
 */
using Ozeki.Media;

namespace Ozeki.VoIP
{
    internal class CallLimitConfigurator : ICallLimitConfigurator
    {
        #region Properties

        public CallLimitMode MaxCallLimitMode { get; set; }

        public string CustomSpeechText { get; set; }

        public string CustomWavFilePath { get; set; }

        #endregion

        #region Constructor

        public CallLimitConfigurator()
        {

        }

        #endregion
    }
}
