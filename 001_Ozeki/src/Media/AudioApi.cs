/*
 * Selectable audio back ends WASAPI, Waveform and PortAudio, valued 0 to 2.
 */
namespace Ozeki.Media
{
  public enum AudioApi
  {
    WASAPI,
    Waveform,
    PortAudio,
  }
}
