using Ozeki.Common;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    public static class ContactParamEx
    {
        // Fetch transport type based on contact parameter.
        // Return value (OzTuple<bool, TransportType>):
        //      item1 : bool indicating if transport type is specified, otherwise UDP is defaulted
        //      item2 : TransportType, parsed out if known, default to UDP
        internal static OzTuple<bool, TransportType> GetTransportType(this ContactParam contact)
        {
            TransportType type = TransportType.Other;

            foreach (var param in contact.ContactParams)
            {
                if (param.Name.ToLower().Equals("transport"))
                {
                    type = TransportTypeEx.FromString(param.Value);
                }
            }
            if (type == TransportType.Other)
            {
                foreach (var param in contact.Address.UriParameters)
                {
                    if (param.Name.ToLower().Equals("transport"))
                    {
                        type = TransportTypeEx.FromString(param.Value);
                        break;
                    }
                }
            }

            var succ = true;
            // An unknown or missing transport is reported as not given, and UDP is returned.
            if (type == TransportType.Other)
            {
                succ = false;
                type = TransportType.Udp;   // default transport type
            }
            return new OzTuple<bool, TransportType>(succ, type);
        }
    }
}
