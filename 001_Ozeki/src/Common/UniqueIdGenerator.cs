using System;

namespace Ozeki.Common
{
    /// <summary>
    /// Makes identifiers that are unique for the life of the process and in practice beyond it.
    /// </summary>
    public static class UniqueIdGenerator
    {
        /// <summary>
        /// 32 hexadecimal digits of a new GUID, for example "9f0c3a...".
        /// </summary>
        public static string GenerateId()
        {
            return Guid.NewGuid().ToString("N");
        }
    }
}
