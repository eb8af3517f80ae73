using Ozeki.Common;

namespace Ozeki.Media
{
    /// <summary>
    /// Conversions between Origin and the o= field.
    /// </summary>
    public static class OriginEx
    {
        public static SDPOrigin AsSDPOrigin(this Origin origin)
        {
            if (origin == null)
                return null;
            return new SDPOrigin(origin.Username, origin.SessionId, origin.SessionVersion, NetType.Internet, origin.AddressType, origin.Address);
        }

        /// <summary>
        /// Null if the field is missing.
        /// </summary>
        public static Origin AsOrigin(this SDPOrigin origin)
        {
            if (origin == null)
                return null;
            return new Origin(origin.Username, origin.SessionId, origin.SessionVersion, origin.AddressType, origin.Address);
        }
    }
}
