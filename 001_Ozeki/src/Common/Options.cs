/*
 * Combinable option bits; None is 0, so an unset Options value means no options.
 */
using System;

namespace Ozeki.Common
{
  [Flags]
  internal enum Options
  {
    None = 0,
    KeepStreamsOpen = 1,
    CheckForSFX = 2,
    GiveDirectoryEntries = 4,
  }
}
