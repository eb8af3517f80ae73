/*
 * Extends IEntry with WriteTo, which takes a target stream and an extraction listener.
 */
using System.IO;

namespace Ozeki.Common
{
  internal interface IArchiveEntry : IEntry
  {
    void WriteTo(Stream stream, IExtractionListener listener);
  }
}
