using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Ozeki.VoIP
{
	/// <summary>
	/// This parser handles a causal grammar exception of the lower layer(TCP), that solve by separating the contents for 2.
	/// In a lower layers grammar, it is possible for an aspect of the grammar to be violated in such a way that a
	/// receiver can recover the correct value from context.  For example , the analogous situation with the colon is seen
	/// with the Server header field, which contains both tokens and LWS.  If the comment form is used for the server product,
	/// the parser in the presence of proxies will be unable to separate the two elements (server-product | server-version)
	/// and (comment).  For implementations that want to handle
	/// this, we want to allow for the ability to separate both by providing more tolerant parsing.
	/// </summary>
	internal class CausalGrammarExceptionsParserExtension : CommonSIPParserExtension
	{
		public CausalGrammarExceptionsParserExtension(SIP3261Parser parser) : base(parser) { }

		public override Method ParseExtensionMethod()
		{
			return null;
		}

		/// <summary>
		/// The name comparison is case-sensitive; only exactly "Server" is handled, and null tells
		/// the caller this extension does not apply.
		/// </summary>
		public override Header ParseHeader(string headerName)
		{
			if (headerName.Equals("Server"))
			{
				return PWrongServerHeader();
			}
			return null;
		}

		/// <summary>
		/// The original:
		/// Server = "Server" HCOLON server-val *(LWS server-val)
		/// server-val = product / comment
		/// product = token [SLASH product-version]
		/// product-version = token
		/// This version can parse the wrong Server Header
		/// </summary>
		private Header PWrongServerHeader()
		{
			bool isComment = false;
			string serverProduct = null;
			string version = null;
			List<ServerVal> vals = new List<ServerVal>();
			// A leading '(' marks a comment-form value, which carries no version; a version after
			// a slash is still consumed so the reader moves past it.
			if ((isComment = SIPParser.IsChar('(')))
			{
				serverProduct = SIPParser.PComment();
			}
			else
			{
				serverProduct = SIPParser.PToken();
			}
			if (SIPParser.PSlash())
			{
				version = SIPParser.PToken();
			}
			vals.Add(isComment ? new ServerVal(serverProduct) : new ServerVal(serverProduct, version));
			// A bare CRLF right after the first value ends the header with a single value.
			if (SIPParser.PString("\r\n"))
			{
				return new ServerHeader(vals);
			}
			// Further values must start with a space or '('; the latter accepts a comment run
			// directly onto the previous value with no whitespace, which strict grammar would
			// reject.
			while (SIPParser.IsChar(' ') || SIPParser.IsChar('('))
			{
				//server-val
				isComment = false;
				serverProduct = null;
				version = null;
				SIPParser.SkipSpaces();
				if ((isComment = SIPParser.IsChar('(')))
				{
					serverProduct = SIPParser.PComment();
				}
				else
				{
					serverProduct = SIPParser.PToken();
				}
				if (SIPParser.PSlash())
				{
					version = SIPParser.PToken();
				}
				vals.Add(isComment ? new ServerVal(serverProduct) : new ServerVal(serverProduct, version));
			}
			return new ServerHeader(vals);
		}
	}

	/// <summary>
	/// Represents an extension to the basic sip parser, which contains the new msut methods and headers.
	/// </summary>
	public abstract class CommonSIPParserExtension
	{
		/// <summary>
		/// Returning null means the extension does not recognise the header, letting another
		/// handler take it.
		/// </summary>
		public abstract Header ParseHeader(string headerName);
		protected SIP3261Parser SIPParser { get; private set; }

		protected CommonSIPParserExtension(SIP3261Parser parser) { SIPParser = parser; }

		public virtual Method ParseExtensionMethod()
		{
			return null;
		}
	}

	/// <summary>
	/// Preparsing the invalid proxy authenticate headers to be correct
	/// </summary>
	public class InvaildProxyAuthenticateParser : CommonSIPParserExtension
	{
		public InvaildProxyAuthenticateParser(SIP3261Parser parser) : base(parser) { }

		public override Method ParseExtensionMethod()
		{
			return null;
		}

		public override Header ParseHeader(string headerName)
		{
			// Matching ignores case, so "Proxy-Authenticate" and "PROXY-AUTHENTICATE" are both
			// handled.
			if (headerName.ToLower() != "proxy-authenticate") //if not return null
			{
				return null;
			}

			Challenge ch = PChallenge();
			if (ch == null)
			{
				return null;
			}
			return new ProxyAuthenticate(ch);
		}

		private Challenge PChallenge()
		{
			// Digest
			if (SIPParser.PString("Digest"))
			{
				SIPParser.SkipSpaces();

				IEnumerable<DigestElement> digElements = PDigElements();
				return new Challenge("Digest", digElements);
			}
			else
			{
				return SIPParser.POtherChallange();
			}
		}

		private IEnumerable<DigestElement> PDigElements()
		{

			// The rest of the line is split on every comma, so a quoted value containing a comma,
			// such as a qop list, gets cut into separate chunks.
			string[] chunks = SIPParser.PGetLine().Split(',');

			List<DigestElement> res = new List<DigestElement>();
			foreach (string chunk in chunks)
			{
				// The element name is matched on a lowercased copy, but the value is taken from
				// the original chunk, so its case is kept.
				string c = chunk.ToLower();
				string value = null;
				DigElementType? type = null;
				//realm
				if (c.StartsWith("realm")) type = DigElementType.Realm;
				else if (c.StartsWith("domain")) type = DigElementType.Domain;
				else if (c.StartsWith("nonce")) type = DigElementType.Nonce;
				else if (c.StartsWith("opaque")) type = DigElementType.Opaque;
				else if (c.StartsWith("stale")) type = DigElementType.Stale;
				else if (c.StartsWith("algorithm")) type = DigElementType.Algorithm;
				else if (c.StartsWith("qop")) type = DigElementType.Qop;

				if (type.HasValue)
				{
					// Quotes are optional and the value is limited to letters, digits and ".:_-";
					// "nonce=\"ab/c\"" captures only "ab", and a chunk whose value begins with
					// another character is skipped.
					string elemRegex = "\\w+=\\\"?([A-Za-z0-9.:_-]+)\\\"?";
					Match m = Regex.Match(chunk, elemRegex, RegexOptions.IgnoreCase);
					if (m.Success && m.Groups.Count > 1)
					{
						value = m.Groups[1].Value;
						res.Add(new DigestElement(type.Value, value));
					}
				}
			}
			return res;
		}
	}

	/// <summary>
	/// Handles a restricted grammar exception that the lower layer(UDP) can violate an aspect of the grammar in such a way,
	/// that the reciever can recover the correct value from context
	/// </summary>
	internal class MistypedHeaderParserExtension : CommonSIPParserExtension
	{
		private readonly Dictionary<string, HeaderDelegate> dict = new Dictionary<string, HeaderDelegate>();

		public MistypedHeaderParserExtension(SIP3261Parser parser) : base(parser)
		{
			// Keys are lowercase because lookups lowercase the incoming name; hyphen-less
			// spellings and single-letter compact forms map to the same parser as the full name.
			dict.Add("via", parser.PVia);
			dict.Add("v", parser.PVia);

			dict.Add("expires", parser.PExpires);

			dict.Add("from", parser.PFrom);
			dict.Add("f", parser.PFrom);

			dict.Add("accept", parser.PAccept);

			dict.Add("to", parser.PTo);
			dict.Add("t", parser.PTo);

			dict.Add("accept-encoding", parser.PAcceptEncoding);
			dict.Add("acceptencoding", parser.PAcceptEncoding);

			dict.Add("accept-language", parser.PAcceptLanguage);
			dict.Add("acceptlanguage", parser.PAcceptLanguage);

			dict.Add("alert-info", parser.PAlertInfo);
			dict.Add("alertinfo", parser.PAlertInfo);

			dict.Add("allow", parser.PAllow);

			dict.Add("authentication-info", parser.PAuthenticationInfo);
			dict.Add("authenticationinfo", parser.PAuthenticationInfo);

			dict.Add("authorization", parser.PAuthorization);

			dict.Add("call-id", parser.PCallID);
			dict.Add("callid", parser.PCallID);
			dict.Add("i", parser.PCallID);

			dict.Add("call-info", parser.PCallInfo);
			dict.Add("callinfo", parser.PCallInfo);

			dict.Add("contact", parser.PContact);
			dict.Add("m", parser.PContact);

			dict.Add("content-disposition", parser.PContentDisposition);
			dict.Add("contentdisposition", parser.PContentDisposition);

			dict.Add("content-encoding", parser.PContentEncoding);
			dict.Add("contentencoding", parser.PContentEncoding);
			dict.Add("e", parser.PContentEncoding);

			dict.Add("content-language", parser.PContentLanguage);
			dict.Add("contentlanguage", parser.PContentLanguage);

			dict.Add("content-length", parser.PContentLength);
			dict.Add("contentlength", parser.PContentLength);
			dict.Add("l", parser.PContentLength);

			dict.Add("content-type", parser.PContentType);
			dict.Add("contenttype", parser.PContentType);
			dict.Add("c", parser.PContentType);

			dict.Add("cseq", parser.PCSeq);

			dict.Add("date", parser.PDate);

			dict.Add("error-info", parser.PErrorInfo);
			dict.Add("errorinfo", parser.PErrorInfo);

			dict.Add("in-reply-to", parser.PInReplyTo);
			// Every placement of the two hyphens is listed so any partial omission still resolves.
			dict.Add("inreply-to", parser.PInReplyTo);
			dict.Add("in-replyto", parser.PInReplyTo);
			dict.Add("inreplyto", parser.PInReplyTo);

			dict.Add("max-forwards", parser.PMaxForwards);
			dict.Add("maxforwards", parser.PMaxForwards);

			dict.Add("mime-version", parser.PMIMEVersion);
			dict.Add("mimeversion", parser.PMIMEVersion);

			dict.Add("min-expires", parser.PMinExpires);
			dict.Add("minexpires", parser.PMinExpires);

			dict.Add("organization", parser.POrganization);

			dict.Add("priority", parser.PPriority);

			dict.Add("proxy-authenticate", parser.PProxyAuthenticate);
			dict.Add("proxyauthenticate", parser.PProxyAuthenticate);

			dict.Add("proxy-authorization", parser.PProxyAuthorization);
			dict.Add("proxyauthorization", parser.PProxyAuthorization);

			dict.Add("proxy-require", parser.PProxyRequire);
			dict.Add("proxyrequire", parser.PProxyRequire);

			dict.Add("record-route", parser.PRecordRoute);
			dict.Add("recordroute", parser.PRecordRoute);

			dict.Add("reply-to", parser.PReplyTo);
			dict.Add("replyto", parser.PReplyTo);

			dict.Add("require", parser.PRequire);

			dict.Add("retry-after", parser.PRetryAfter);
			dict.Add("retryafter", parser.PRetryAfter);

			dict.Add("route", parser.PRoute);

			dict.Add("server", parser.PServer);

			dict.Add("subject", parser.PSubject);
			dict.Add("s", parser.PSubject);

			dict.Add("supported", parser.PSupported);
			dict.Add("k", parser.PSupported);

			dict.Add("timestamp", parser.PTimestamp);

			dict.Add("unsupported", parser.PUnsupported);

			dict.Add("user-agent", parser.PUserAgent);
			dict.Add("useragent", parser.PUserAgent);

			dict.Add("warning", parser.PWarning);

			dict.Add("www-authenticate", parser.PWWWAuthenticate);
			dict.Add("wwwauthenticate", parser.PWWWAuthenticate);
		}

		public override Method ParseExtensionMethod()
		{
			return null;
		}

		/// <summary>
		/// Returns null for names not in the table, so unknown headers fall through to other
		/// handling.
		/// </summary>
		public override Header ParseHeader(string headerName)
		{
			var key = headerName.ToLower();
			if (dict.ContainsKey(key))
			{
				return (dict[key])();

			}
			return null;
		}

		private delegate Header HeaderDelegate();
	}

}
