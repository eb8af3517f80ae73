/*
 * Extension helpers that build an AddrSpec from a plain string or from a SIPAddress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ozeki.Common;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    public static class AddrSpecEx
    {
        public static AddrSpec ToAddrSpec(this string address, string pbxAddress)
        {
            var addr = string.Empty;
            if (address.Contains("@"))
            {
                addr = address.Split(new string[] { "@" }, StringSplitOptions.None)[0];
            }
            else
            {
                addr = address;
                address = string.Format("{0}@{1}", address, pbxAddress);
            }

            // Only the part before '@' is checked for ':', so "1001@host:5070" still gets "sip:"
            // while "sip:1001@host" is left alone.
            if (!addr.Contains(":"))
            {
                address = string.Format("sip:{0}", address);
            }

            return AddrSpecParser.Parse(address, false, true);
        }

        public static AddrSpec AsAddrSpec(this SIPAddress address)
        {
            var list = new List<UriParameter>();
            foreach (var param in address.Parameters)
            {
                list.Add(new UriParameter(param.Name, param.Value));
            }

            var addrSpec = new AddrSpec(address.AddrSpecType, address.UserName, address.Address, list);
            // The username is percent-escaped after the AddrSpec is built, through
            // AddrSpec.EscapeUsername.
            addrSpec.EscapeUsername();
            return addrSpec;
        }
    }
}
