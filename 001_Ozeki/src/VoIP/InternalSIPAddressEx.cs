/*
 * Extension helpers that convert SIP header objects (To, From, Contact, name and addr-spec forms)
 * into SIPAddress values and back, read its rinstance and transport URI parameters, and decide
 * whether two contact addresses match. The ToSIPAddress overloads for headers pick the
 * name-address form when present and fall back to the bare addr-spec, so all of them end in the
 * AddrSpec conversion. ToContactHeader and AsRequestUri go the other way, writing the address's
 * parameters into a Contact header or a request URI string, and GetSIPAddress builds an address
 * from a typed-in user string.
 */
using System.Collections.Generic;
using System.Linq;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    public static class InternalSIPAddressEx
    {
        public static string GetRInstance(this SIPAddress address)
        {
            return address.GetParam("rinstance");
        }

        /// <summary>
        /// Returns every rinstance value rather than just one, so ContactCompare can match any pair
        /// of values between the two addresses.
        /// </summary>
        public static List<string> GetRInstances(this SIPAddress address)
        {
            return address.GetParams("rinstance");
        }

        public static TransportType GetTransport(this SIPAddress address)
        {
            var transportName = address.GetParam("transport");
            var retVal = TransportTypeEx.FromString(transportName);
            return retVal;
        }

        /// <summary>
        /// Compares the two addresses. If transport, username, domain, and port is equal, returns true.
        /// If both contains rinstance parameter and their values are equal, returns true.
        /// </summary>
        /// <param name="address"></param>
        /// <param name="other"></param>
        /// <returns></returns>
        public static bool ContactCompare(this SIPAddress address, SIPAddress other)
        {
            var rinstances = address.GetRInstances();
            var compRInstances = other.GetRInstances();

            // When PartiallyEquals fails, one shared rinstance value is enough to match; otherwise
            // user name, host and port must all agree, and transport is not checked on this path.
            if (!address.PartiallyEquals(other))
            {
                foreach (var rinstance in rinstances)
                {
                    foreach (var compRInstance in compRInstances)
                    {
                        if (rinstance == compRInstance)
                        {
                            return true;
                        }
                    }
                }

                if (address.UserName != other.UserName) return false;
                if (address.Host != other.Host || address.Port != other.Port) return false;
                return true;
            }

            // When PartiallyEquals passes, the rinstance sets must still overlap, or both be
            // empty, and the transport parameters must agree.
            var rinstanceEqual = false;
            foreach (var rinstance in rinstances)
            {
                foreach (var compRInstance in compRInstances)
                {
                    if (rinstance == compRInstance)
                    {
                        rinstanceEqual = true;
                        break;
                    }
                }
                if (rinstanceEqual) break;
            }

            // Two addresses with no rinstance at all count as matching here, so only transport can
            // still reject them.
            if (rinstances.Count == 0 && compRInstances.Count == 0) rinstanceEqual = true;
            if (!rinstanceEqual) return false;

            var transport = address.GetTransport();
            var compTransport = other.GetTransport();
            if (transport != compTransport) return false;

            return true;
        }

        public static SIPAddress ToSIPAddress(this NameAddress addr)
        {
            // The display name is set after the addr-spec conversion because AddrSpec itself has
            // no display name.
            var retVal = ToSIPAddress(addr.AddrSpec);
            retVal.DisplayName = addr.DisplayName;
            return retVal;
        }

        public static SIPAddress ToSIPAddress(this AddrSpec addr)
        {
            // Every URI parameter is copied through AddOrUpdateParam, so the address keeps the
            // addr-spec's transport, rinstance and other parameters.
            var retVal = new SIPAddress(addr.Type, null, addr.Username, addr.Address);
            foreach (var param in addr.UriParameters)
            {
                retVal.AddOrUpdateParam(param.Name, param.Value);
            }

            return retVal;
        }

        public static SIPAddress ToSIPAddress(this Contact contact)
        {
            // A wildcard Contact has no address, so callers get null. First() is applied to
            // ContactParam, so only the first contact is converted.
            if (contact.IsStar) return null;
            var first = contact.ContactParam.First();
            if (first == null) return null;

            // Prefers the name-address form, which keeps the display name.
            if (first.NameAddress != null)
                return first.NameAddress.ToSIPAddress();

            return first.ToSIPAddress();
        }

        public static SIPAddress ToSIPAddress(this ContactParam contact)
        {
            if (contact.NameAddress != null)
                return contact.NameAddress.ToSIPAddress();

            return contact.AddrSpec.ToSIPAddress();
        }

        public static SIPAddress ToSIPAddress(this To to)
        {
            if (to.NameAddress != null)
                return to.NameAddress.ToSIPAddress();

            return to.AddrSpec.ToSIPAddress();
        }

        public static SIPAddress ToSIPAddress(this From from)
        {
            if (from.NameAddress != null)
                return from.NameAddress.ToSIPAddress();

            return from.AddrSpec.ToSIPAddress();
        }

        public static NameAddress ToNameAddress(this SIPAddress address)
        {
            // Only the display name is added on top of the addr-spec built from the address.
            var addr = address.AsAddrSpec();
            var retVal = new NameAddress(address.DisplayName, addr);
            return retVal;
        }

        public static Contact ToContactHeader(this SIPAddress address, int? expires = null)
        {
            var transportType = address.GetTransport();
            // The transport comes from the address's own transport parameter, so the header keeps
            // whatever transport the address already names.
            return address.ToContactHeader(address.AddrSpecType, transportType, expires);
        }

        public static Contact ToContactHeader(this SIPAddress address, AddrSpecType addSpecType, TransportType transportType, int? expires = null)
        {
            var transport = Transport.CreateTransport(transportType);

            var uriParams = new List<UriParameter>();
            // UDP gets no transport parameter; any other transport is written with its token
            // first.
            if (transportType != TransportType.Udp)
                uriParams.Add(new UriParameter("transport", transport.Token));

            foreach (var param in address.Parameters)
            {
                // The address's own transport parameter is skipped, matched case-insensitively, so
                // the header carries only the one written above.
                if (param.Name.ToLower() == "transport") continue;
                uriParams.Add(new UriParameter(param.Name, param.Value));
            }

            var addr = new AddrSpec(addSpecType, address.UserName, address.Address, uriParams, null);
            addr.EscapeUsername();

            var genParams = new List<GenericParam>();
            // Expires is added as a generic contact parameter, not a URI parameter, and only when
            // a value is given.
            if (expires != null)
                genParams.Add(new GenericParam("expires", expires.ToString()));

            var contact = new Contact(new ContactParam(addr, genParams));
            return contact;
        }



        /// <summary>
        /// Always writes the "sip:" scheme whatever the address type. Parameters are joined with
        /// a ';' between them.
        /// </summary>
        public static string AsRequestUri(this SIPAddress address)
        {
            var paramStr = string.Empty;
            // Parameters are written as name=value with no escaping, in the order the address
            // holds them.
            foreach (var param in address.Parameters)
                paramStr += (paramStr.Length > 0 ? ";" : "") + param.Name + "=" + param.Value;

            if (string.IsNullOrEmpty(address.UserName))
            {
                if (!string.IsNullOrEmpty(paramStr))
                    return "sip:" + address.Address + ";" + paramStr;

                return "sip:" + address.Address;
            }

            // For example user "user1", address "host" and one parameter transport=tcp give
            // "sip:user1@host;transport=tcp".
            if (!string.IsNullOrEmpty(paramStr))
                return "sip:" + address.UserName + "@" + address.Address + ";" + paramStr;

            return "sip:" + address.UserName + "@" + address.Address;
        }

        public static SIPAddress GetSIPAddress(string user, string defaultAddress)
        {
            var _user = user;
            var _type = AddrSpecType.Sip;

            // Without an '@' the whole string becomes the user name, scheme prefix included, and
            // the caller's defaultAddress and the sip type are kept.
            var split = user.Split('@');
            if (split.Length > 1)
			{
                _user = split[0];
                defaultAddress = split[1];

                var userSplit = _user.Split(':');
                if (userSplit.Length > 1)
                {
                    _user = userSplit[1];
                    string uriType = userSplit[0].ToLower();
                    if (uriType.Equals("sip"))
                    {
                        _type = AddrSpecType.Sip;
                    }
                    else if (uriType.Equals("sips"))
                    {
                        _type = AddrSpecType.Sips;
                    }
                    else
                    {
                        _type = AddrSpecType.AbsoluteUri;
                    }
                }
			}

            return new SIPAddress(_type, null, _user, defaultAddress);
        }
    }
}
