using System;
using System.Linq;

namespace Ozeki.Network
{
    /// <summary>
    /// TransportType extended methods
    /// </summary>
    public static class TransportTypeEx
    {
        /// <summary>
        /// Creates a valid transport type object from string
        /// </summary>
        /// <param name="transportTypeString">Representative string</param>
        /// <returns>Returns a valid transport type enum object</returns>
        public static TransportType FromString(string transportTypeString)
        {
            if (string.IsNullOrEmpty(transportTypeString))
            {
                return TransportType.Udp;
            }

            switch (transportTypeString.ToLower())
            {
                case "tcp":
                    {
                        return TransportType.Tcp;
                    }
                case "udp":
                    {
                        return TransportType.Udp;
                    }
                case "tls":
                    {
                        return TransportType.Tls;
                    }
                case "stcp":
                    {
                        return TransportType.Stcp;
                    }
                default:
                    {
                        return TransportType.Udp;  
                    }
                
            }
        }

        /// <summary>
        /// Gets TRUE if the protocol is reliable, FALSE if protocol is unreliable
        /// </summary>
        /// <param name="transportType">Transport Type</param>
        /// <returns>is method reliable</returns>
        public static bool IsReliable(this TransportType transportType){

            if (transportType == TransportType.Udp){

                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets 5060 if the protocol is UDP/TCP or 5061 if protocol is TLS.
        /// </summary>
        /// <param name="transportType">Transport Type</param>
        /// <returns>Default port value</returns>
        public static int GetDefaultPort(this TransportType transportType)
        {
            if (transportType == TransportType.Tls)
            {
                return 5061;
            }

            return 5060;
        }

        /// <summary>
        /// Converts custom enum type to string
        /// </summary>
        /// <param name="transportType">Converts transport type from enum element to string</param>
        /// <returns>String</returns>
        public static string ToString(this TransportType transportType)
        {
            switch (transportType)
            {
                case TransportType.Tcp:
                    {
                        return "tcp";
                    }
                case TransportType.Udp:
                    {
                        return "udp";
                    }
                case TransportType.Tls:
                    {
                        return "tls";
                    }
                    case TransportType.Stcp:  
                    {  
                        return "stcp"; 
                    }
            }
            return "udp";
        }

    }
}
