/*
 * Gets and sets encoder and decoder video settings. Only the encoder setter takes bits per pixel
 * and reports success.
 */
namespace Ozeki.Media
{
  public interface IVideoCodecConfigurable
  {
    bool SetEncoderConfig(int width, int height, double frameRate, double bitsPerPixel);

    VideoCodecConfig GetEncoderConfig();

    void SetDecoderConfig(int width, int height, double frameRate);

    VideoCodecConfig GetDecoderConfig();
  }
}
