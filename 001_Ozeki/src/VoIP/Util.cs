/*
 * Helpers for building SIP messages: printers that join message parts or objects with a separator,
 * copiers that clone headers from one message into another, parameter lookups by name, and
 * converters between route and record-route entries. The copy helpers add clones, not the source
 * instances, and return the target message so calls can be chained.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ozeki.VoIP
{
    public static class Util
    {
        public static string InnerSepPrintList(this IEnumerable<ISIPMessagePart> list, string c)
        {
            StringBuilder buff = new StringBuilder();
            
            // The list is enumerated twice, once to count it and once to print it. The separator
            // goes before every item except the first, so [a, b, c] with ', ' prints 'a, b, c'.
            var listSize = list.Count(); int i = 0;

            foreach (ISIPMessagePart o in list)
            {
                if (i++ > 0 && i <= listSize)
                {
                    buff.Append(c).Append(o.SIPStringPart());
                }
                else
                {
                    buff.Append(o.SIPStringPart());
                }
            }

            return buff.ToString();
        }

        public static string FirstSepPrintList(this IEnumerable<ISIPMessagePart> list, char c)
        {
            StringBuilder buff = new StringBuilder();

            // The separator goes before every item, including the first: [a, b] with ';' prints
            // ';a;b', and an empty list prints ''.
            foreach (ISIPMessagePart o in list)
            {
                buff.Append(c).Append(o.SIPStringPart());
            }

            return buff.ToString();
        }

        public static string InnerSepPrintObjectList(this IEnumerable<object> list, string c)
        {
            StringBuilder buff = new StringBuilder();

            var listSize = list.Count(); int i = 0;

            foreach (object o in list)
            {
                if (i++ > 0 && i <= listSize)
                {
                    buff.Append(c).Append(o);
                }
                else
                {
                    buff.Append(o);
                }
            }

            return buff.ToString();
        }

        public static string FirstSepPrintList(this IEnumerable<object> list, char c)
        {
            StringBuilder buff = new StringBuilder();

            foreach (object o in list)
            {
                buff.Append(c).Append(o);
            }

            return buff.ToString();
        }


        public static SIPMessage CopyHeader<T>(this SIPMessage msg, HeaderType ht, SIPMessage other) where T: Header, ISIPCloneable<T>
        {
            T header = other.GetHeader(ht) as T; System.Diagnostics.Debug.Assert(header != null, "No " + typeof(T) + " header in other");
            msg.AddHeader(header.SIPClone());
            return msg;
        }

        public static SIPMessage CopyHeader<T>(this SIPMessage msg, SIPMessage other) where T : Header, ISIPCloneable<T>
        {
            // Unlike the HeaderType overload, this one leaves msg unchanged when the header is
            // missing.
            T header = other.GetHeader<T>(); if (header == null) return msg;
            msg.AddHeader(header.SIPClone());
            return msg;
        }

        public static SIPMessage CopyRecordRoute(this SIPMessage msg, SIPMessage other)
        {
            // Every Record-Route header of other is cloned and added, in the order other holds
            // them.
            foreach (Header header in other.Headers)
            {
                if (header is RecordRoute) msg.AddHeader(((RecordRoute)header).SIPClone());
            }
            return msg;
        }

        public static SIPMessage CopyViaHeaders(this SIPMessage msg, SIPMessage other)
        {
            foreach (Header header in other.Headers)
            {
                if (header is Via)
                    msg.AddHeader(((Via)header).SIPClone());
            }
            return msg;
        }

        public static GenericParam GetNamedParam(this IEnumerable<GenericParam> gps, string name)
        {
            foreach (GenericParam gp in gps)
            {
                // Names compare with case-sensitive Equals. The first match wins, and no match
                // gives null.
                if (gp.Name.Equals(name)) return gp;
            }
            return null;
        }

        public static UriParameter GetNamedUriParam(this IEnumerable<UriParameter> gps, string name)
        {
            foreach (UriParameter gp in gps)
            {
                if (gp.Name.Equals(name)) return gp;
            }
            return null;
        }

        public static RecRoute AsRecRoute(this RouteParam routeParam)
        {
            // Builds the other type of route entry from clones of the name-address and the
            // parameter list.
            return new RecRoute(routeParam.NameAddress.SIPClone(), routeParam.RrParam.SIPCloneEnum<GenericParam>());
        }

        public static RouteParam AsRouteParam(this RecRoute recRoute)
        {
            return new RouteParam(recRoute.NameAddress.SIPClone(), recRoute.RRParam.SIPCloneEnum<GenericParam>());
        }
    }
}
