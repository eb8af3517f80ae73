/*
 * Streaming or seekable access; Streaming is 0, which also makes it the default.
 */
namespace Ozeki.Common
{
  internal enum StreamingMode
  {
    Streaming,
    Seekable,
  }
}
