/*
 * Lists six host operating systems, valued 0 to 5 by declaration order.
 */
namespace Ozeki.Common
{
  internal enum HostOS
  {
    MSDOS,
    OS2,
    Win32,
    Unix,
    MacOS,
    BeOS,
  }
}
