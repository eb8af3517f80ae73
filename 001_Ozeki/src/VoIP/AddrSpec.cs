/*
 * Represents a SIP or SIPS URI, or another absolute URI, as its scheme, user part, host, optional
 * port, URI parameters and URI headers. The constructor sets the type first, because
 * SetAddressPort reads it while splitting the given address into Host and Port. For absolute URIs
 * that split also rewrites Address and Username, and the scheme is then taken from the original
 * text. SIPStringPart writes the parts back out as text, SIPClone rebuilds an instance through the
 * same constructor, and GetAddressPort picks the transport endpoint, with a default port when none
 * was given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ozeki.Common;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    public class AddrSpec : ISIPMessagePart, ISIPCloneable<AddrSpec>
    {
        /// <summary>
        /// Owned lists, filled by copying in the constructor and by the Add methods; they are
        /// exposed outward only as enumerables.
        /// </summary>
        private readonly List<UriParameter> _uriParameters;
        private readonly List<UriHeader> _uriHeaders;

        public string UriScheme { get; private set; }
        public AddrSpecType Type { get; private set; }
        public string Username { get; private set; }
        public string Address { get; private set; }
        public string Host { get; private set; }

        /// <summary>
        /// Null when the address names no port or its port text does not parse as an integer.
        /// </summary>
        public int? Port { get; private set; }

        public IEnumerable<UriParameter> UriParameters => _uriParameters;

        public IEnumerable<UriHeader> UriHeaders => _uriHeaders;

        public AddrSpec(AddrSpecType type,
            string username,
            string address,
            IEnumerable<UriParameter> uriParameters = null,
            IEnumerable<UriHeader> uriHeaders = null)
        {
            _uriParameters = new List<UriParameter>();
            _uriHeaders = new List<UriHeader>();

            Type = type;
            Username = username;
            Address = address;
            // Must follow the Type assignment, since the split depends on Type; for absolute URIs
            // it overwrites the Address and Username set just above.
            SetAddressPort(address);
            UriScheme = GetUriScheme(type, address);

            if (uriParameters != null)
                _uriParameters.AddRange(uriParameters);

            if (uriHeaders != null)
                _uriHeaders.AddRange(uriHeaders);
        }

        public static string GetUriScheme(AddrSpecType type, string address)
        {
            if (type == AddrSpecType.Sip) // the default
                return "sip";
            if (type == AddrSpecType.Sips)
                return "sips";
            if (type == AddrSpecType.AbsoluteUri)
            {
                // For example "tel:+15551234" gives "tel", while text with no colon falls back to
                // "uri"; any other type falls through to an empty scheme.
                var parts = address.Split(':');
                if (parts.Length > 1)
                {
                    return parts[0];
                }
                return "uri";
            }
            return "";
        }

        private void SetAddressPort(string uri)
        {

            // Only the second colon-separated piece is kept, so "tel:+15551234" sets Host, Address
            // and Username all to "+15551234"; without a colon the whole text becomes Host and
            // Address, and Username is left as passed in.
            if (Type == AddrSpecType.AbsoluteUri)
            {
                var total = uri.Split(':');
                if (total.Length > 1)
                {
                    Host = total[1];
                    Address = Host;
                    Username = Host;
                }
                else
                {
                    Host = total[0];
                    Address = Host;
                }
                return;
            }
            // Otherwise "host:port" is split; e.g. "example.org:5070" gives Host "example.org" and
            // Port 5070. A port that does not parse leaves Port null, while Address keeps the full
            // text.
            // A bracketed IPv6 host is kept whole; only a ':' after its closing ']' starts the port.
            var close = uri.StartsWith("[") ? uri.IndexOf(']') : -1;
            // For "[::1]:5070", close is 4, so the parts become "[::1]" and "5070"; the empty
            // piece before the first colon after ']' is skipped.
            var addrParts = close >= 0
                ? new[] { uri.Substring(0, close + 1) }.Concat(uri.Substring(close + 1).Split(':').Skip(1)).ToArray()
                : uri.Split(':');
            Host = addrParts[0];
            if (addrParts.Length > 1)
                if (Int32.TryParse(addrParts[1], out var p))
                    Port = p;
        }

        internal void EscapeUsername()
        {
            Username = EscapeUsername(Username);
        }

        // This method processes special characters through escaping, that is according to the SIP Standard
        // (https://datatracker.ietf.org/doc/html/rfc3261#section-19.1.2, Chapter 25.1 for SIP generic syntax)
        // unreserved  =  alphanum / mark
        // mark        =  "-" / "_" / "." / "!" / "~" / "*" / "'"
        //                 / "(" / ")"
        internal static string EscapeUsername(string username)
        {
            var newUsername = username;
            if (newUsername == null)
                newUsername = "";
            newUsername = Common.StringHelper.ReplaceAccentedCharacters(newUsername);
            // Characters outside this set, such as a space or '%', are percent-encoded, so "john
            // doe" becomes "john%20doe"; a null username yields an empty string.
            var pattern = @"[^a-zA-Z0-9-_.!~*'\(\)&=\+\$,;\?\/]";
            newUsername = System.Text.RegularExpressions.Regex.Replace(newUsername, pattern, s => Uri.EscapeDataString(s.Value));
            return newUsername;
        }

        internal void UnescapeUsername()
        {
            var newUsername = Username;
            if (newUsername == null)
                newUsername = "";

            // Reverses the percent-encoding, turning "john%20doe" back into "john doe"; a null
            // username becomes empty.
            newUsername = Uri.UnescapeDataString(newUsername);
            Username = newUsername;
        }

        public void AddUriParameter(UriParameter parameter)
        {
            _uriParameters.Add(parameter);
        }

        public void AddUriHeader(UriHeader header)
        {
            _uriHeaders.Add(header);
        }

        internal bool ContainsUriParameter(string paramName)
        {
            // Names match case-insensitively, so "Transport" finds a parameter named "transport".
            var paramLowercase = paramName.ToLower();
            foreach (var param in _uriParameters)
            {
                var nameLowercase = param.Name.ToLower();
                if (nameLowercase == paramLowercase)
                    return true;
            }

            return false;
        }

        public string SIPStringPart()
        {
            var sb = new System.Text.StringBuilder();

            // An absolute URI is written as scheme and host only; its parameters and headers are
            // not emitted.
            if (Type == AddrSpecType.AbsoluteUri)
            {
                sb.Append(UriScheme);
                sb.Append(":");
                sb.Append(Host);
                return sb.ToString();
            }

            if (Type == AddrSpecType.Sip)
                sb.Append("sip:");
            else if (Type == AddrSpecType.Sips)
                sb.Append("sips:");

            if (!string.IsNullOrEmpty(Username))
                sb.Append(Username).Append('@');

            sb.Append(Address);

            if (_uriParameters.Count != 0)
                sb.Append(Util.FirstSepPrintList(_uriParameters.Cast<ISIPMessagePart>(), ';'));

            // Headers follow a single '?' and are joined with '&'.
            if (_uriHeaders.Count != 0)
                sb.Append('?').Append(Util.InnerSepPrintList(_uriHeaders.Cast<ISIPMessagePart>(), "&"));

            return sb.ToString();
        }

        public AddrSpec SIPClone() => new AddrSpec(Type, Username,
            Type == AddrSpecType.AbsoluteUri && UriScheme != "uri" ? UriScheme + ":" + Address : Address,
            _uriParameters, _uriHeaders);

        public string GetUserHost()
        {
            if (!string.IsNullOrEmpty(Username))
                return Username + "@" + Address;
            return Address;
        }

        public override bool Equals(object obj)
        {
            var that = obj as AddrSpec;
            if (that == null) return false;

            if (!Type.Equals(that.Type)) return false;
            if (Username != that.Username) return false;
            if (!Address.Equals(that.Address)) return false;
            if (!Host.Equals(that.Host)) return false;
            // Port is compared only when this instance has one; a port on the other side alone
            // does not make them unequal.
            if (Port.HasValue && ((that.Port == null) || !Port.Equals(that.Port))) return false;
            // Each parameter and header here must be found in the other instance, using their own
            // equality.
            foreach (var param in UriParameters)
            {
                if (!that.UriParameters.Contains(param)) return false;
            }
            foreach (var header in UriHeaders)
            {
                if (!that.UriHeaders.Contains(header)) return false;
            }

            return true;
        }

        public OzTuple<string, int> GetAddressPort(TransportType transportType)
        {
            // With no explicit port, TLS uses 5061 and every other transport 5060; the host
            // returned is Host, without any port text.
            var intPort = 5060;
            if (Port.HasValue)
                intPort = Port.Value;
            else if (transportType == TransportType.Tls)
                intPort = 5061;
            return new OzTuple<string, int>(Host, intPort);
        }
    }
}
