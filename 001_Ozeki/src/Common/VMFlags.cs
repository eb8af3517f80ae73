/*
 * Names distinct single-bit values that can be combined bitwise.
 */
namespace Ozeki.Common
{
  internal enum VMFlags
  {
    None = 0,
    VM_FC = 1,
    VM_FZ = 2,
    /// <summary>
    /// Unchecked cast makes 0x80000000 int.MinValue, the top bit.
    /// </summary>
    VM_FS = unchecked((int)0x80000000),
  }
}
