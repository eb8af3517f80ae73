/*
 * Describes one archive entry's metadata: its path, sizes, CRC, directory, encryption and split
 * flags, and four optional timestamps.
 */
using System;

namespace Ozeki.Common
{
  internal interface IEntry
  {
    /// <summary>
    /// The timestamps are nullable, so an entry may carry none, some or all of them.
    /// </summary>
    DateTime? ArchivedTime { get; }

    long CompressedSize { get; }

    uint Crc { get; }

    DateTime? CreatedTime { get; }

    string FilePath { get; }

    bool IsDirectory { get; }

    bool IsEncrypted { get; }

    bool IsSplit { get; }

    DateTime? LastAccessedTime { get; }

    DateTime? LastModifiedTime { get; }

    long Size { get; }
  }
}
