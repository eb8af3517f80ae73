/*
 * Steps through entries with MoveToNextEntry and writes the current Entry to a stream.
 */
using System.IO;

namespace Ozeki.Common
{
  internal interface IReader
  {
    ReaderType ReaderType { get; }

    IEntry Entry { get; }

    void WriteEntryTo(Stream writableStream);

    bool MoveToNextEntry();
  }
}
