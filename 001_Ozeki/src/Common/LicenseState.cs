/*
 * Three license states, Activated, Expired and Trial, valued 0 to 2.
 */
namespace Ozeki.Common
{
  public enum LicenseState
  {
    Activated,
    Expired,
    Trial,
  }
}
