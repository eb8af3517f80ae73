/*
 * Holds the call-limit mode along with custom speech text and WAV file path settings.
 */
namespace Ozeki.VoIP
{
    public interface ICallLimitConfigurator
    {
        CallLimitMode MaxCallLimitMode { get; set; }

        string CustomSpeechText { get; set; }

        string CustomWavFilePath { get; set; }
    }
}
