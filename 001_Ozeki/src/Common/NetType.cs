/*
 * Single-member network type; Internet is 0 and so is also the default value.
 */
namespace Ozeki.Common
{
  public enum NetType
  {
    Internet,
  }
}
