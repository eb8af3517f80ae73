/*
 * One archive volume, identified by the FileInfo of its backing file.
 */
using System.IO;

namespace Ozeki.Common
{
  internal interface IVolume
  {
    FileInfo VolumeFile { get; }
  }
}
