/*
 * Compares this instance to another object using a supplied non-generic IComparer.
 */
using System.Collections;

namespace Ozeki.Common
{
  public interface IStructuralComparable
  {
    int CompareTo(object other, IComparer comparer);
  }
}
