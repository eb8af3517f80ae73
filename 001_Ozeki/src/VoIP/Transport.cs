/*
 * Represents a transport parameter as a TransportType paired with the token written into SIP text.
 * The two CreateTransport factories map a TransportType to its token, or a token back to a type.
 * Unknown tokens are kept as TransportType.Other with their original text, so the wire form stays
 * as received.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Via/sent-protocol/transport-param, Contact/uri-parameters/transport-param
    /// </summary>
    public class Transport : ISIPMessagePart
    {
        /// <summary>
        /// 
        /// </summary>
        public TransportType Value { get; private set; }

        /// <summary>
        /// 
        /// </summary>
        public string Token { get; private set; }

        /// <summary>
        /// Transport constructor.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="token"></param>
        public Transport(TransportType value, string token)
        {
            Value = value;
            Token = token;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public string SIPStringPart()
        {
            // Only the token is written, so an Other transport keeps whatever text it was created
            // with.
            return Token;
        }

        /// <summary>
        /// Create transport from transport type
        /// </summary>
        /// <returns></returns>
        public static Transport CreateTransport(TransportType t)
        {
            // Only the four listed types have tokens. Any other TransportType value, including
            // Other, throws ArgumentException because there is no text to write.
            switch (t)
            {
                case TransportType.Udp:
                    return new Transport(t, "UDP");
                case TransportType.Tcp:
                    return new Transport(t, "TCP");
                case TransportType.Tls:
                    return new Transport(t, "TLS");
                case TransportType.Stcp:
                    return new Transport(t, "STCP");
                default:
                    throw new ArgumentException("CreateVia:" + t);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="tr"></param>
        /// <returns></returns>
        public static Transport CreateTransport(string tr)
        {
            // Matching is exact and case-sensitive, so "UDP" maps to Udp, while "udp" falls
            // through to Other and keeps the token "udp".
            if (tr == "UDP")
            {
                return new Transport(TransportType.Udp, tr);
            }
            if (tr == "TLS")
            {
                return new Transport(TransportType.Tls, tr);
            }
            if (tr == "TCP")
            {
                return new Transport(TransportType.Tcp, tr);
            }
            if (tr == "STCP")
            {
                return new Transport(TransportType.Stcp, tr);
            }
            // A null tr also reaches this line and produces Other with a null token.
            return new Transport(TransportType.Other, tr);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            Transport t2 = obj as Transport;
            if (t2 == null)
            {
                return false;
            }

            // Both the type and the token must match, so Udp/"UDP" and Other/"UDP" differ.
            if (!Value.Equals(t2.Value))
            {
                return false;
            }

            if (!Token.Equals(t2.Token))
            {
                return false;
            }

            return true;
        }
    }
}
