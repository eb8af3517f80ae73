/*
 * A 16-bit header flag set whose one member sets only the top bit of a short.
 */
namespace Ozeki.Common
{
  internal enum HeaderFlags : short
  {
    LONG_BLOCK = short.MinValue, // 0x8000
  }
}
