/*
 * Read-only view of an archive: its entries, its volumes and a total size as a long.
 */
using System.Collections.Generic;

namespace Ozeki.Common
{
  internal interface IArchive
  {
    IEnumerable<IArchiveEntry> Entries { get; }

    long TotalSize { get; }

    IEnumerable<IVolume> Volumes { get; }
  }
}
