/*
 * Same members and values as LicenseState, but a distinct type, so converting between them needs a
 * cast.
 */
namespace Ozeki.Common
{
  public enum LicenseType
  {
    Activated,
    Expired,
    Trial,
  }
}
