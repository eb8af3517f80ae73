/*
 * Bit flags for kinds of implicit use; Default is 7, which is Access (1), Assign (2) and
 * InstantiatedWithFixedConstructorSignature (4) combined.
 */
using System;

namespace Ozeki.Common
{
  [Flags]
  public enum ImplicitUseKindFlags
  {
    Default = 7,
    Access = 1,
    Assign = 2,
    InstantiatedWithFixedConstructorSignature = 4,
    InstantiatedNoFixedConstructorSignature = 8,
  }
}
