using System;
using System.Collections.Generic;
using System.Linq;
using Ozeki.Common;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    /// <summary>
    /// A helper class to build SIP headers
    /// </summary>
    internal class SIPHeaderBuilder
    {
        /// <summary>
        /// Builds a SIP header CallID with the given CallID
        /// </summary>
        /// <param name="callid">The CallID</param>
        /// <returns>SIP header object of the type CallID</returns>
        public CallID CallID(string callid)
        {
            // The value is used as given; no identifier is generated here.
            return new CallID(callid);
        }

        /// <summary>
        /// Builds a SIP header CSeq with the given CSeq number and CSeq method
        /// </summary>
        /// <param name="n">The CSeq number</param>
        /// <param name="m">The CSeq method</param>
        /// <returns>SIP header object of the type CSeq</returns>
        public CSeq CSeq(int n, MethodType m)
        {
            // Uses the standard method for the given type.
            return new CSeq(n, Method.CreateMethod(m));
        }

        /// <summary>
        /// Builds a SIP header CSeq with the given CSeq number and CSeq method
        /// </summary>
        /// <param name="n">The CSeq number</param>
        /// <param name="m">The CSeq method</param>
        /// <returns>SIP header object of the type CSeq</returns>
        public CSeq CSeq(int n, string m)
        {
            // Any string method is wrapped as an extension-type method, even if it names a
            // standard one.
            return new CSeq(n, new Method(MethodType.Extension, m));
        }

        /// <summary>
        /// Builds a SIP header From with the given URI and tag
        /// </summary>
        /// <param name="address">The SIP URI of the caller</param>
        /// <param name="tag">The tag, optional</param>
        /// <returns>SIP header object of the type From</returns>
        public From From(SIPAddress address, string tag = null)
        {
            // A null tag produces a From header with no tag parameter, as used for a new dialog.
            List<GenericParam> genericParams = new List<GenericParam>();
            if (tag != null)
            {
                genericParams.Add(new FromParam(tag));
            }
            NameAddress fromURI = address.ToNameAddress();
            // The display name is escaped before the header is built, so it is written in quoted
            // form.
            fromURI.EscapeDisplayName();
            From from = new From(fromURI, genericParams);
            return from;
        }

        /// <summary>
        /// Builds a SIP header MaxForwards with the given number
        /// </summary>
        /// <param name="m">The MaxForwards number</param>
        /// <returns>SIP header object of the type MaxForwards</returns>
        public MaxForwards MaxForwards(int m)
        {
            return new MaxForwards(m);
        }

        /// <summary>
        /// Builds a SIP header To with the given URI and tag
        /// </summary>
        /// <param name="address">The SIP URI of the callee</param>
        /// <param name="tag">The tag, optional</param>
        /// <returns>SIP header object of the type To</returns>
        public To To(SIPAddress address, string tag = null)
        {
            // A null tag produces a To header with no tag parameter, as for an initial request.
            List<GenericParam> genericParams = new List<GenericParam>();
            if (tag != null)
            {
                genericParams.Add(new ToParam(tag));
            }
            NameAddress toURI = address.ToNameAddress();
            // The display name is escaped before it is placed in the header, as for From.
            toURI.EscapeDisplayName();
            To to = new To(toURI, genericParams);
            return to;
        }

        /// <summary>
        /// Builds the Via header
        /// </summary>
        /// <param name="transportType">Transport type</param>
        /// <param name="branch">Branch value</param>
        /// <param name="host">Host value</param>
        /// <param name="port">Port value</param>
        /// <returns>The Via header</returns>
        public Via Via(TransportType transportType, string branch, string host, int? port = null)
        {
            // The Via gets exactly one entry carrying only the branch parameter, sent with
            // protocol SIP/2.0 over the given transport.
            List<ViaParams> viaParams = new List<ViaParams>();
            List<ViaParam> viaParamses = new List<ViaParam>();
            var transport = Transport.CreateTransport(transportType);
            var protocol = new SendProtocol("SIP", "2.0", transport);
            viaParams.Add(ViaParams.Branch(branch));
            // A null port leaves the port out of the host part.
            viaParamses.Add(new ViaParam(protocol, new OzTuple<string, int?>(host, port), viaParams));
            return new Via(viaParamses);
        }

        /// <summary>
        /// Builds the Contact header
        /// </summary>
        /// <param name="addrSpecType">AddrSpec type</param>
        /// <param name="displayName">Display name</param>
        /// <param name="username">Username</param>
        /// <param name="address">Address</param>
        /// <param name="transportType">Transport type</param>
        /// <returns>The Contact header</returns>
        public Contact Contact(AddrSpecType addrSpecType, string displayName, string username, string address, TransportType transportType)
        {
            var uriParams = new List<UriParameter>();
            // UDP is left implicit; any other transport is written as a transport URI parameter.
            if (transportType != TransportType.Udp)
            {
                var transport = VoIP.Transport.CreateTransport(transportType);
                uriParams.Add(new UriParameter("transport", transport.Token));
            }
            var addrSpec = new AddrSpec(addrSpecType, username, address, uriParams, null);
            ContactParam col;
            // Without a display name the address is written bare rather than as a name-address.
            if (displayName != null)
            {
                col = new ContactParam(new NameAddress(displayName, addrSpec), new List<GenericParam>());
            }
            else
            {
                col = new ContactParam(addrSpec, new List<GenericParam>());
            }
            return new Contact(new List<ContactParam>() { col });
        }

        /// <summary>
        /// Builds the Allow header
        /// </summary>
        /// <param name="methods">SIP methods</param>
        /// <returns>The Allow header</returns>
        public Allow Allow(IEnumerable<MethodType> methods)
        {
            // The methods are converted lazily by Select; the sequence is enumerated by the Allow
            // header, not here.
            return new Allow(methods.Select(mt => Method.CreateMethod(mt)));
        }

        /// <summary>
        /// Builds an Accept header without the compulsory Content-Type.
        /// </summary>
        /// <returns>The Accept header</returns>
        public Accept Accept()
        {
            // The header carries no media ranges.
            return new Accept();
        }

        /// <summary>
        /// Builds an Accept-Encoding header with an empty list of Encodings.
        /// </summary>
        /// <returns>The Accept-Encoding header</returns>
        public AcceptEncoding AcceptEncoding()
        {
            // An empty encoding list.
            return new AcceptEncoding(new List<Encoding>());
        }
    }
}
