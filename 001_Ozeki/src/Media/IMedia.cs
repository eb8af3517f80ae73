/*
 * Start and stop contract that IAudioControl and the wave devices build on.
 */
namespace Ozeki.Media
{
  public interface IMedia
  {
    void Start();

    void Stop();
  }
}
