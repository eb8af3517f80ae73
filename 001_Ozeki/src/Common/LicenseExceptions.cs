/*
 * License error codes numbered consecutively from 30000 to 30007. They run from a license that is
 * already set, through empty or invalid credentials and an expired trial, to disallowed calls,
 * lines and IP camera connections.
 */
namespace Ozeki.Common
{
  public enum LicenseExceptions
  {
    LicenseIsAlreadySet = 30000, // 0x00007530
    UserIDCannotBeEmpty = 30001, // 0x00007531
    LicenseKeyCannotBeEmpty = 30002, // 0x00007532
    InvalidUsernameOrLicenseKey = 30003, // 0x00007533
    NotAllowCalls = 30004, // 0x00007534
    TrialPeriodExpired = 30005, // 0x00007535
    NotAllowLines = 30006, // 0x00007536
    NotAllowIPCamConnection = 30007, // 0x00007537
  }
}
