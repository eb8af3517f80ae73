using System;
using System.Collections.Generic;
using Ozeki.Common;

namespace Ozeki.VoIP
{
	/// <summary>
	/// Parser for AddrSpec URIs.
	/// </summary>
	public class AddrSpecParser
	{
		/// <summary>
		/// Parses the given URI and createas AddrSpec instance. Decodes percent encoded characters in user names by default.
		/// </summary>
		/// <param name="uri"> URI to parse. </param>
		/// <param name="unescape"> Should the whole URI be unescaped before parsing? </param>
		/// <param name="unescapeUserName"> Should username be unescaped after parsing? </param>
		public static AddrSpec Parse(string uri, bool unescape = false, bool unescapeUserName = true)
		{
			// A null input yields a null result rather than an exception, so callers must check
			// for null.
			if (uri == null)
			{
				return null;
			}
			if (unescape)
			{
				uri = System.Uri.UnescapeDataString(uri);
			}
			// The scheme is detected before the prefix is stripped; anything not starting with
			// "sip:" or "sips:" is kept whole as an absolute URI.
			AddrSpecType uriType = PAddrSpecType(uri);
			switch (uriType)
			{
				case AddrSpecType.Sip:
					//remove sip:
					uri = uri.Substring(4);
					break;
				case AddrSpecType.Sips:
					//remove sips:
					uri = uri.Substring(5);
					break;
			}
			if (uriType == AddrSpecType.AbsoluteUri)
			{
				return ParseAbsoluteURI(uri);
			}

			// Splitting on the first '@' only keeps any later '@' in the host part; with no '@'
			// the user name is empty, not null.
			string[] s = uri.Split(new char[] { '@' }, 2);
			string hostAndParams, username;
			if (s.Length == 1)
			{
				hostAndParams = s[0];
				username = String.Empty;
			}
			else
			{
				username = s[0];
				hostAndParams = s[1];
			}

			// Headers are split off at the first '?' before parameters at the first ';', so a ';'
			// inside the header section stays in the headers.
			OzTuple<string, string> hostAndParamsPair = SplitHeaders(hostAndParams);
			string headers = hostAndParamsPair.Item2;

			//split by uri for-params and host&port
			OzTuple<string, string> hostPortParamsPair = SplitParams(hostAndParamsPair.Item1);

			string paramString = hostPortParamsPair.Item2;
			string host = hostPortParamsPair.Item1;
			// For "sip:alice@host:5060;transport=udp?subject=hi" the host is "host:5060", the
			// parameters "transport=udp" and the headers "subject=hi".
			IEnumerable<UriParameter> ps = PUriParams(paramString);
			IEnumerable<UriHeader> hs = PHeaders(headers);
			AddrSpec tmp = new AddrSpec(uriType, username, host, ps, hs);
			if (unescapeUserName)
			{
				tmp.UnescapeUsername();
			}
			return tmp;
		}

		/// <summary>
		/// Recieves an AddrSpec instance from an URI statring with a "request-URI".
		/// </summary>
		/// <param name="uri"> a string containing an absolute URI </param>
		public static AddrSpec ParseAbsoluteURI(string uri)
		{
			return new AddrSpec(AddrSpecType.AbsoluteUri, null, uri, null, null);
		}

		/// <summary>
		/// Returns the AddrSpecType of the given string
		/// </summary>
		/// <param name="uri"> The SIP uri to parse</param>
		private static AddrSpecType PAddrSpecType(string uri)
		{
			//first test the longer string to avoid misinterpretation
			if (uri.StartsWith("sips:"))
			{
				return AddrSpecType.Sips;
			}
			if (uri.StartsWith("sip:"))
			{
				return AddrSpecType.Sip;
			}
			return AddrSpecType.AbsoluteUri;
		}

		/// <summary>
		/// Unlike Parse, a string with more than one '@' gives a null user name and an empty host.
		/// </summary>
		private static OzTuple<string, string> PUserHost(string uri)
		{
			string username = null;
			string hostport = "";
			string[] sa = uri.Split('@');
			if (sa.Length == 1)
			{
				hostport = sa[0];
			}
			else if (sa.Length == 2)
			{
				username = sa[0];
				hostport = sa[1];
			}
			return new OzTuple<string, string>(username, hostport);
		}

		private static IEnumerable<UriParameter> PUriParams(string paramsString)
		{
			var uriParams = new List<UriParameter>();

			if (String.IsNullOrEmpty(paramsString))
			{
				return uriParams;
			}

			string[] paramss = paramsString.Split(';');
			foreach (var param in paramss)
			{
				// A parameter with more than one '=' is dropped silently; one without '=' becomes
				// a flag parameter, and an empty segment from ";;" is kept with an empty name.
				string[] pair = param.Split('=');
				if (pair.Length > 2)
				{
					continue;
				}
				UriParameter p;
				if (pair.Length == 2)
				{
					p = new UriParameter(pair[0], pair[1]);
				}
				else
				{
					p = new UriParameter(pair[0]);
				}
				uriParams.Add(p);
			}
			return uriParams;
		}

		private static IEnumerable<UriHeader> PHeaders(string headersString)
		{
			var headers = new List<UriHeader>();
			if (String.IsNullOrEmpty(headersString))
			{
				return headers;
			}
			var headerss = headersString.Split('&');
			foreach (var h in headerss)
			{
				// Only the first '=' separates name and value, so a header value may itself
				// contain '='.
				var pair = h.Split(new char[] { '=' }, 2);
				if (pair.Length == 2)
				{
					headers.Add(new UriHeader(pair[0], pair[1]));
				}
				else
				{
					headers.Add(new UriHeader(pair[0]));
				}
			}
			return headers;
		}

		private static OzTuple<string, string> SplitHeaders(string uri)
		{
			string[] sa = uri.Split(new char[] { '?' }, 2);
			string hostParams = sa[0];
			string headers = "";
			if (sa.Length > 1)
				headers = sa[1];
			return new OzTuple<string, string>(hostParams, headers);
		}

		private static OzTuple<string, string> SplitParams(string uri)
		{
			string[] sa = uri.Split(new char[] { ';' }, 2);
			string host = sa[0];
			string uriParams = "";
			if (sa.Length > 1)
				uriParams = sa[1];
			return new OzTuple<string, string>(host, uriParams);
		}
	}
}
