/*
 * Marks an address as IP4 or IP6; IP4 is 0, so a default value means IP4.
 */
namespace Ozeki.Common
{
    public enum AddressType
    {
        IP4 = 0,
        IP6 = 1,
    }
}
