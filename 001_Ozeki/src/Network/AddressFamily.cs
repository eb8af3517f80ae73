/*
 * IP address family with IPv4 as 1 and IPv6 as 2; no member has the value zero.
 */
namespace Ozeki.Network
{
  internal enum AddressFamily
  {
    IPv4 = 1,
    IPv6 = 2,
  }
}
