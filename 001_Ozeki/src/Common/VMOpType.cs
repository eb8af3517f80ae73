/*
 * Four operand kinds for VM instructions, valued 0 to 3 by order.
 */
namespace Ozeki.Common
{
  internal enum VMOpType
  {
    VM_OPREG,
    VM_OPINT,
    VM_OPREGMEM,
    VM_OPNONE,
  }
}
