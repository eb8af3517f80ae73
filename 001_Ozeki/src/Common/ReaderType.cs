/*
 * Five archive reader kinds, Rar through GZip, valued 0 to 4 by order.
 */
namespace Ozeki.Common
{
  internal enum ReaderType
  {
    Rar,
    Zip,
    Tar,
    TarGZip,
    GZip,
  }
}
