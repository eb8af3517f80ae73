/*
 * Names five flush levels, None through Finish, valued 0 to 4 by declaration order.
 */
namespace Ozeki.Common
{
  internal enum FlushType
  {
    None,
    Partial,
    Sync,
    Full,
    Finish,
  }
}
