/*
 * Empty abstract base shared by the DNS record types, such as ANameRecord and NSRecord.
 */
using Ozeki.Network;

namespace Ozeki.Network
{
    abstract class OzDNSRecordBase
    {
        protected OzDNSRecordBase()
        {
        }
    }
}
