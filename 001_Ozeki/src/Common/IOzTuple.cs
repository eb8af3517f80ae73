/*
 * Tuple contract with a Size, comparer-based hashing and string output through a StringBuilder.
 */
using System.Collections;
using System.Text;

namespace Ozeki.Common
{
  internal interface IOzTuple
  {
    int GetHashCode(IEqualityComparer comparer);

    int Size { get; }

    string ToString(StringBuilder sb);
  }
}
