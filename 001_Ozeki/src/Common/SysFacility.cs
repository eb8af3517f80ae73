namespace Ozeki.Common
{
  /// <summary>
  /// Syslog facility; the value is the facility code of RFC 5424.
  /// </summary>
  internal enum SysFacility
  {
    User = 1,
  }
}
