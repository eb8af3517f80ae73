/*
 * Turns raw SIP text into SIPMessage objects by recursive descent on top of LLParser.
 * ParseFunction reads the request or status line, then loops over header lines until a blank line,
 * and finally reads a body whose size comes from Content-Length. Each header is dispatched by
 * name, first through a table of built-in header parsers and then through the registered parser
 * extensions. All methods share the base parser's position Idx. Many of them call PushIndex before
 * trying an alternative, then ThrowIndex when it succeeds or PopIndex when it fails. Extensions
 * are tried in registration order, RFC numbers control which extensions may be added, and Parse
 * and ParseMany report the unread text through RemainingData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections;
using System.Globalization;
using Ozeki.Common;
using System.Text.RegularExpressions;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Simple RFC 3261 parser.
    /// </summary>
    public sealed class SIP3261Parser : Ozeki.Common.LLParser<SIPMessage>, ISIPParser
    {
        /// <summary>
        /// Extensions tried, in list order, for methods and headers the built-in code does not
        /// produce. The three common extensions added by the constructor sit at the front, ahead of
        /// any extension registered later.
        /// </summary>
        private List<CommonSIPParserExtension> ParserExtensions;
        /// <summary>
        /// RFC numbers already supported. It starts with 3261 and grows with each extension
        /// accepted by RegisterParserExtension. That method also checks dependencies against this
        /// set and ignores an extension whose number is already here.
        /// </summary>
        private HashSet<int> RFCNumbers;
        /// <summary>
        /// Signature of every built-in header parser: it reads from the current position and
        /// returns a Header, or null when the value does not fit the expected grammar.
        /// </summary>
        private delegate Header HeaderDelegate();
        /// <summary>
        /// Maps a header name, full or compact, to its parser. Lookup uses the dictionary's default
        /// case-sensitive string comparison, so a lower-case 'via' does not reach PVia and is
        /// handled as a name with no table entry.
        /// </summary>
        private Dictionary<string, HeaderDelegate> HeaderParserFunctions;
        /// <summary>
        /// Fills the header table and marks RFC 3261 as supported, then adds three common
        /// extensions directly to the list. These extensions bypass RegisterParserExtension, so
        /// they add no RFC number and face no dependency check.
        /// </summary>
        public SIP3261Parser()
        {
            this.ParserExtensions = new List<CommonSIPParserExtension>();
            this.RFCNumbers = new HashSet<int>();
            this.HeaderParserFunctions = new Dictionary<string, HeaderDelegate>();
            this.InitializeHeaderParserFunctions();
            this.RFCNumbers.Add(3261);
            this.RegisterCommonParserExtension(new MistypedHeaderParserExtension(this));
            this.RegisterCommonParserExtension(new InvaildProxyAuthenticateParser(this));
            this.RegisterCommonParserExtension(new CausalGrammarExceptionsParserExtension(this));
        }
        private void InitializeHeaderParserFunctions()
        {
            // Each full header name and its RFC 3261 compact form (v, f, t, i, m, e, l, c, s, k)
            // point to the same parser. Dictionary.Add throws on a duplicate key, so each name may
            // appear only once in this table.
            this.HeaderParserFunctions.Add("Via", new HeaderDelegate(this.PVia));
            this.HeaderParserFunctions.Add("v", new HeaderDelegate(this.PVia));
            this.HeaderParserFunctions.Add("Expires", new HeaderDelegate(this.PExpires));
            this.HeaderParserFunctions.Add("From", new HeaderDelegate(this.PFrom));
            this.HeaderParserFunctions.Add("f", new HeaderDelegate(this.PFrom));
            this.HeaderParserFunctions.Add("Accept", new HeaderDelegate(this.PAccept));
            this.HeaderParserFunctions.Add("To", new HeaderDelegate(this.PTo));
            this.HeaderParserFunctions.Add("t", new HeaderDelegate(this.PTo));
            this.HeaderParserFunctions.Add("Accept-Encoding", new HeaderDelegate(this.PAcceptEncoding));
            this.HeaderParserFunctions.Add("Accept-Language", new HeaderDelegate(this.PAcceptLanguage));
            this.HeaderParserFunctions.Add("Alert-Info", new HeaderDelegate(this.PAlertInfo));
            this.HeaderParserFunctions.Add("Allow", new HeaderDelegate(this.PAllow));
            this.HeaderParserFunctions.Add("Authentication-Info", new HeaderDelegate(this.PAuthenticationInfo));
            this.HeaderParserFunctions.Add("Authorization", new HeaderDelegate(this.PAuthorization));
            this.HeaderParserFunctions.Add("Call-ID", new HeaderDelegate(this.PCallID));
            this.HeaderParserFunctions.Add("i", new HeaderDelegate(this.PCallID));
            this.HeaderParserFunctions.Add("Call-Info", new HeaderDelegate(this.PCallInfo));
            this.HeaderParserFunctions.Add("Contact", new HeaderDelegate(this.PContact));
            this.HeaderParserFunctions.Add("m", new HeaderDelegate(this.PContact));
            this.HeaderParserFunctions.Add("Content-Disposition", new HeaderDelegate(this.PContentDisposition));
            this.HeaderParserFunctions.Add("Content-Encoding", new HeaderDelegate(this.PContentEncoding));
            this.HeaderParserFunctions.Add("e", new HeaderDelegate(this.PContentEncoding));
            this.HeaderParserFunctions.Add("Content-Language", new HeaderDelegate(this.PContentLanguage));
            this.HeaderParserFunctions.Add("Content-Length", new HeaderDelegate(this.PContentLength));
            this.HeaderParserFunctions.Add("l", new HeaderDelegate(this.PContentLength));
            this.HeaderParserFunctions.Add("Content-Type", new HeaderDelegate(this.PContentType));
            this.HeaderParserFunctions.Add("c", new HeaderDelegate(this.PContentType));
            this.HeaderParserFunctions.Add("CSeq", new HeaderDelegate(this.PCSeq));
            this.HeaderParserFunctions.Add("Date", new HeaderDelegate(this.PDate));
            this.HeaderParserFunctions.Add("Error-Info", new HeaderDelegate(this.PErrorInfo));
            this.HeaderParserFunctions.Add("In-Reply-To", new HeaderDelegate(this.PInReplyTo));
            this.HeaderParserFunctions.Add("Max-Forwards", new HeaderDelegate(this.PMaxForwards));
            this.HeaderParserFunctions.Add("Mime-Version", new HeaderDelegate(this.PMIMEVersion));
            this.HeaderParserFunctions.Add("Min-Expires", new HeaderDelegate(this.PMinExpires));
            this.HeaderParserFunctions.Add("Organization", new HeaderDelegate(this.POrganization));
            this.HeaderParserFunctions.Add("Priority", new HeaderDelegate(this.PPriority));
            this.HeaderParserFunctions.Add("Proxy-Authenticate", new HeaderDelegate(this.PProxyAuthenticate));
            this.HeaderParserFunctions.Add("Proxy-Authorization", new HeaderDelegate(this.PProxyAuthorization));
            this.HeaderParserFunctions.Add("Proxy-Require", new HeaderDelegate(this.PProxyRequire));
            this.HeaderParserFunctions.Add("Record-Route", new HeaderDelegate(this.PRecordRoute));
            this.HeaderParserFunctions.Add("Reply-To", new HeaderDelegate(this.PReplyTo));
            this.HeaderParserFunctions.Add("Require", new HeaderDelegate(this.PRequire));
            this.HeaderParserFunctions.Add("Retry-After", new HeaderDelegate(this.PRetryAfter));
            this.HeaderParserFunctions.Add("Route", new HeaderDelegate(this.PRoute));
            this.HeaderParserFunctions.Add("Server", new HeaderDelegate(this.PServer));
            this.HeaderParserFunctions.Add("Subject", new HeaderDelegate(this.PSubject));
            this.HeaderParserFunctions.Add("s", new HeaderDelegate(this.PSubject));
            this.HeaderParserFunctions.Add("Supported", new HeaderDelegate(this.PSupported));
            this.HeaderParserFunctions.Add("k", new HeaderDelegate(this.PSupported));
            this.HeaderParserFunctions.Add("Timestamp", new HeaderDelegate(this.PTimestamp));
            this.HeaderParserFunctions.Add("Unsupported", new HeaderDelegate(this.PUnsupported));
            this.HeaderParserFunctions.Add("User-Agent", new HeaderDelegate(this.PUserAgent));
            this.HeaderParserFunctions.Add("Warning", new HeaderDelegate(this.PWarning));
            this.HeaderParserFunctions.Add("WWW-Authenticate", new HeaderDelegate(this.PWWWAuthenticate));
        }
        /// <summary>
        /// Accepts an extension at most once per RFC number: a number already present returns
        /// silently, before any dependency is looked at. Every dependency must already be
        /// registered, or an ArgumentException names the first missing one and nothing is added.
        /// The cast at the end throws InvalidCastException for an extension that is not a
        /// CommonSIPParserExtension.
        /// </summary>
        public void RegisterParserExtension(SIPParserExtension extension)
        {
            int rfcNumber = extension.RFCNumber;
            if (this.RFCNumbers.Contains(rfcNumber))
                return;
            IEnumerable<int> dependencies = extension.GetRFCDependencies;
            if (dependencies != null)
                foreach (int dependency in dependencies)
                    if (!this.RFCNumbers.Contains(dependency))
                        throw new ArgumentException(
                            "Missing dependency " + dependency +
                            " for " + rfcNumber);
            // Appended, so it is tried after the common extensions and after every extension
            // registered before it. The RFC number is recorded only after the list add succeeds.
            this.ParserExtensions.Add((CommonSIPParserExtension)extension);
            this.RFCNumbers.Add(rfcNumber);
        }
        /// <summary>
        /// Adds an extension with no RFC bookkeeping; the constructor uses it for the built-in
        /// common extensions.
        /// </summary>
        private void RegisterCommonParserExtension(CommonSIPParserExtension extension)
        {
            this.ParserExtensions.Add(extension);
        }

        /// <summary>
        /// True for 3261 from construction on, and for each RFC number added by
        /// RegisterParserExtension. The common extensions never appear here.
        /// </summary>
        public bool IsExtensionRegistered(int rfcNumber)
        {
            return this.RFCNumbers.Contains(rfcNumber);
        }

        /// <summary>
        /// Reads one message from the current position. The first line decides between a request
        /// and a response, header lines are read until a blank line or the end of data, and a body
        /// is taken only when a Content-Length above zero has been seen. Returns null, with Idx
        /// reset to 0, when the first line fails or fewer than five headers were collected.
        /// </summary>
        protected override SIPMessage ParseFunction()
        {
            // Nothing is left to read, so no message is produced and Idx is left where it is.
            if (this.Idx == this.Data.Length)
                return null;
            SIPMessage message = null;
            #region Parse first line of the message
            // A message can be a request or a response.
            // The first line is a request line or a
            // status line, respectively
            if (this.PString("SIP/2.0"))
                message = this.PStatusLine();
            else
                message = this.PRequestLine();

            // if neither cases, we can return null,
            // because the first line is missing,
            // which MUST be present in any SIP message
            if (message == null)
            {
                // Idx goes back to 0 so that a failed parse does not leave the position inside a
                // partly read first line.
                this.Idx = 0;
                return null;
            }
            this.PCrLf();
            #endregion

            #region Parse headers and body
            // Updated by each Content-Length header, so the last one seen wins. It stays 0 when no
            // such header is present, and then any text after the blank line is not read as body.
            int contentLength = 0;
            while (true)
            {
                if (this.EndOfString())
                    break;
                this.PushIndex();
                #region Parse body
                // if theres no body, theres an empty ending line
                if (this.PString("\r\n"))
                {
                    // Example: with Content-Length 4 and 'abcd' after the blank line, the body is
                    // first set to empty and then replaced by 'abcd', and the CRLF after it is
                    // consumed. With length 0 the empty body stays.
                    message.SetBody("");
                    // if theres no body, the headers end with an empty line
                    if (contentLength > 0)
                    {
                        message.SetBody(this.PBody(contentLength));
                        this.PCrLf();
                    }
                    break;
                }
                #endregion
                #region Parse headers
                Header header = this.PHeader();
                if (header == null)
                {
                    // When a header fails to parse, the rest of its line is consumed together with
                    // trailing spaces and the CRLF. One bad header line is therefore skipped
                    // instead of ending the message.
                    this.PGetLine();
                    this.SkipSpaces();
                    this.PCrLf();
                    // the end has not been reached
                    if (this.Idx <= this.Data.Length)
                        continue;
                    this.PopIndex();
                    break;
                }
                this.SkipSpaces();
                this.PCrLf();
                // Recorded before AddHeader so that the body length is already known when the
                // blank line arrives.
                if (header is ContentLength)
                    contentLength = ((ContentLength)header).Value;
                message.AddHeader(header);
                #endregion
            }
            #region Check message parsing
            // Example: a request carrying only Via, From, To and Call-ID has four headers and is
            // rejected here. Lines skipped as unparseable do not count toward the five.
            if (message.Headers.Count < 5)
            {
                this.Idx = 0;
                return null;
            }
            // Body is still null when the data ended before any blank line. An empty body is set
            // so that CloseConstruction always runs with a body present.
            if (message.Body == null)
                message.SetBody("");
            message.CloseConstruction();
            #endregion
            #endregion

            return message;
        }
        #region Body
        /// <summary>
        /// Takes exactly contentLength characters when that many remain, otherwise everything that
        /// remains, and moves Idx forward by the number of characters returned. Example: with 10
        /// characters remaining and length 4, the first 4 come back and Idx grows by 4. With 3
        /// remaining and length 4, those 3 come back and Idx grows by 3.
        /// </summary>
        private string PBody(int contentLength)
        {
            int currentPositon = this.Idx;
            string remains = this.GetRemains();
            if (remains.Length <= contentLength)
                this.Idx = currentPositon + remains.Length;
            if (remains.Length == contentLength)
                return remains;
            if (remains.Length < contentLength)
                return remains;// to prevent index out of range exception
            remains = remains.Substring(0, contentLength);
            this.Idx = currentPositon + contentLength;
            return remains;
        }
        #endregion
        #region Status line
        /// <summary>
        /// Runs after ParseFunction has consumed 'SIP/2.0'. Example: ' 200 OK' gives code 200 and
        /// reason 'OK'. A missing or non-numeric code returns null, which makes ParseFunction
        /// reject the message.
        /// </summary>
        private Response PStatusLine()
        {
            //SIP/2.0 SP Status-code SP Reason-Phrase CRLF
            this.PSpace();
            int? statusCode = this.PInt();
            if (!statusCode.HasValue)
                return null;
            this.PSpace();
            string reason = this.PGetLine();
            return new Response(new StatusLine(statusCode.Value, reason));
        }
        #endregion
        #region Request line
        /// <summary>
        /// Builds a Request from a method and a request URI. A null method or one with an empty
        /// token returns null. Any exception thrown while the line is read is caught and also
        /// becomes null, so a malformed first line does not escape as an exception.
        /// </summary>
        private Request PRequestLine()
        {
            try
            {
                //Request-Line = Method SP Request-URI SP SIP-Version CRLF
                Method method = this.PMethod();
                if (method == null)
                    return null;
                if (string.IsNullOrEmpty(method.Token))
                    return null;
                this.PSpace();
                // Reads a sip: or sips: URI only up to the next whitespace, so the following '
                // SIP/2.0' is not taken into the URI.
                AddrSpec requestedUrl = this.PRequestUri();
                this.PSpace();
                this.PString("SIP/2.0");
                this.PCrLf();
                return new Request(new RequestLine(method, requestedUrl));
            }
            catch (Exception)
            { }
            return null;
        }
        #endregion
        #region Method
        /// <summary>
        /// Tries the six RFC 3261 methods by literal, then each extension in list order, then any
        /// token as an extension method. Example: 'SUBSCRIBE' that no extension recognises becomes
        /// Method(Extension, 'SUBSCRIBE'). Null comes back only when no token can be read. The same
        /// rules apply to CSeq and Allow values, which call this method too.
        /// </summary>
        private Method PMethod()
        {
            //Method  =  INVITEm / ACKm / OPTIONSm / BYEm
            //           / CANCELm / REGISTERm
            //           / extension-method
            if (this.PString("INVITE"))
                return new Method(MethodType.Invite, "INVITE");
            else if (this.PString("ACK"))
                return new Method(MethodType.Ack, "ACK");
            else if (this.PString("CANCEL"))
                return new Method(MethodType.Cancel, "CANCEL");
            else if (this.PString("OPTIONS"))
                return new Method(MethodType.Options, "OPTIONS");
            else if (this.PString("BYE"))
                return new Method(MethodType.Bye, "BYE");
            else if (this.PString("REGISTER"))
                return new Method(MethodType.Register, "REGISTER");

            if (ParserExtensions.Count > 0)
            {
                foreach (CommonSIPParserExtension parserExtension in ParserExtensions)
                {
                    // Each extension attempt is bracketed by PushIndex and then ThrowIndex when it
                    // returns a method or PopIndex when it returns null. Every later extension and
                    // the token fallback therefore start from the saved position.
                    this.PushIndex();
                    Method method = parserExtension.ParseExtensionMethod();
                    if (method != null)
                    {
                        this.ThrowIndex();
                        return method;
                    }
                    this.PopIndex();
                }
            }

            string token = this.PToken();
            if (token == null)
                return null;
            return new Method(MethodType.Extension, token);
        }
        #endregion
        #region Headers
        /// <summary>
        /// Reads 'name:' and picks a parser in three steps: the built-in table, then each extension
        /// given the name, then a plain ExtensionHeader holding the rest of the line. A name
        /// present in the table never becomes an ExtensionHeader. If both its parser and all
        /// extensions return null, null comes back and ParseFunction skips the line. Example:
        /// 'X-Foo: bar' has no table entry, so unless an extension claims it the result is
        /// ExtensionHeader('X-Foo', 'bar').
        /// </summary>
        private Header PHeader()
        {
            string headerName = this.PRegex(PHeaderRegex);
            if (headerName == null)
                return null;
            // Spaces are allowed between the name and the colon and after the colon. A name not
            // followed by a colon returns null.
            this.SkipSpaces();
            if (!this.PChar(':'))
                return null;
            this.SkipSpaces();
            if (this.HeaderParserFunctions.ContainsKey(headerName))
            {
                // The built-in attempt is bracketed the same way as the extension attempts, so the
                // extensions below start reading the value from its first character.
                this.PushIndex();
                Header result = this.HeaderParserFunctions[headerName]();
                if (result != null)
                {
                    this.ThrowIndex();
                    return result;
                }
                this.PopIndex();
            }
            if (this.ParserExtensions.Count > 0)
            {
                foreach (CommonSIPParserExtension parserExtension in this.ParserExtensions)
                {
                    this.PushIndex();
                    Header result = parserExtension.ParseHeader(headerName);
                    if (result != null)
                    {
                        this.ThrowIndex();
                        return result;
                    }
                    this.PopIndex();
                }
            }
            // Known names stop here on failure, so a malformed standard header is dropped rather
            // than kept as raw text.
            if (this.HeaderParserFunctions.ContainsKey(headerName))
                return null;
            return this.PExtension(headerName, this.PGetLine());
        }
        private Header PExtension(string headerName, string headerValue)
        {
            return new ExtensionHeader(headerName, headerValue);
        }
        /// <summary>
        /// Returns null when PChallange does, which lets PHeader go on to the extensions for this
        /// header.
        /// </summary>
        internal Header PWWWAuthenticate()
        {
            Challenge challenge = this.PChallange();
            if (challenge == null)
                return null;
            return new WWWAuthenticate(challenge);
        }
        /// <summary>
        /// 'Digest' followed by comma-separated digest parameters becomes a Digest challenge; any
        /// other scheme goes to POtherChallange. One unreadable element discards the whole
        /// challenge. Example: 'Digest realm="x", nonce="n"' gives two elements, Realm 'x' and
        /// Nonce 'n'.
        /// </summary>
        private Challenge PChallange()
        {
            if (this.PString("Digest"))
            {
                this.SkipSpaces();
                DigestElement element = this.PDigestCln();
                if (element == null)
                    return null;
                List<DigestElement> digestClns = new List<DigestElement>();
                digestClns.Add(element);
                while (this.PComma())
                {
                    element = this.PDigestCln();
                    if (element == null)
                        return null;
                    digestClns.Add(element);
                }
                return new Challenge("Digest", digestClns);
            }
            else
                return this.POtherChallange();
        }
        /// <summary>
        /// Accepts only the seven challenge parameters realm, domain, nonce, opaque, stale,
        /// algorithm and qop; any other name returns null. Realm, domain, nonce, opaque and qop
        /// must be quoted strings, while stale and algorithm are bare tokens.
        /// </summary>
        private DigestElement PDigestCln()
        {
            if (this.PString("realm"))
            {
                if (!this.PEqual())
                    return null;
                string realm = this.PQuotedString();
                if (realm == null)
                    return null;
                return new DigestElement(DigElementType.Realm, realm);
            }
            else if (this.PString("domain"))
            {
                if (!this.PEqual())
                    return null;
                string domain = this.PQuotedString();
                if (domain == null)
                    return null;
                return new DigestElement(DigElementType.Domain, domain);
            }
            else if (this.PString("nonce"))
            {
                if (!this.PEqual())
                    return null;
                string nonce = this.PQuotedString();
                if (nonce == null)
                    return null;
                return new DigestElement(DigElementType.Nonce, nonce);
            }
            else if (this.PString("opaque"))
            {
                if (!this.PEqual())
                    return null;
                string opaque = this.PQuotedString();
                if (opaque == null)
                    return null;
                return new DigestElement(DigElementType.Opaque, opaque);
            }
            else if (this.PString("stale"))
            {
                if (!this.PEqual())
                    return null;
                string stale = this.PToken();
                if (stale == null)
                    return null;
                // Stale is lowered before the check, so 'TRUE' is stored as 'true'. Anything other
                // than true or false rejects the element.
                stale = stale.ToLower();
                if (stale != "true" && stale != "false")
                    return null;
                return new DigestElement(DigElementType.Stale, stale);
            }
            else if (this.PString("algorithm"))
            {
                if (!this.PEqual())
                    return null;
                string algorithm = this.PToken();
                if (algorithm == null)
                    return null;
                return new DigestElement(DigElementType.Algorithm, algorithm);
            }
            else if (this.PString("qop"))
            {
                if (!this.PEqual())
                    return null;
                string qop = this.PQuotedString();
                if (qop == null)
                    return null;
                return new DigestElement(DigElementType.Qop, qop);
            }
            else
                return null;
        }

        /// <summary>
        /// Skips white space and consumes an opening double quote. When no quote follows, the saved
        /// position is restored, so the white space is left for the caller.
        /// </summary>
        public bool PLdqout()
        {
            this.PushIndex();
            this.SkipWhiteSpaces();
            if (this.PChar('\"'))
            {
                this.ThrowIndex();
                return true;
            }
            this.PopIndex();
            return false;
        }

        /// <summary>
        /// Consumes a closing double quote and then any white space after it. Nothing is skipped
        /// when the quote is missing.
        /// </summary>
        public bool PRdqout()
        {
            if (this.PChar('\"'))
            {
                this.SkipWhiteSpaces();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads a non-Digest challenge: a scheme token, then at least one name=value auth
        /// parameter, with more after commas. Example: 'Basic realm="r"' gives scheme 'Basic' with
        /// the single parameter realm='r'. A scheme with no parameter returns null.
        /// </summary>
        internal Challenge POtherChallange()
        {
            string authSchema = this.PToken();
            if (authSchema == null)
                return null;
            this.SkipSpaces();
            DigestElement authParam = this.PAuthParam();
            if (authParam == null)
                return null;
            List<DigestElement> authParams = new List<DigestElement>();
            authParams.Add(authParam);
            while (this.PComma())
            {
                authParam = this.PAuthParam();
                if (authParam == null)
                    return null;
                authParams.Add(authParam);
            }
            return new Challenge(authSchema, authParams);
        }

        /// <summary>
        /// A comma-separated list of warning values. A single malformed value makes the whole
        /// header null.
        /// </summary>
        internal Header PWarning()
        {
            WarningValue warningValue = this.PWarningValue();
            if (warningValue == null)
                return null;
            List<WarningValue> warningValues = new List<WarningValue>();
            warningValues.Add(warningValue);
            while (this.PComma())
            {
                warningValue = this.PWarningValue();
                if (warningValue == null)
                    return null;
                warningValues.Add(warningValue);
            }
            return new Warning(warningValues);
        }
        /// <summary>
        /// Reads a three-digit code, an agent token and a quoted text, each separated by spaces.
        /// Example: '399 proxy "Busy"' gives WarningValue(399, 'proxy', 'Busy'). The code regex
        /// admits exactly three digits, which is what int.Parse receives.
        /// </summary>
        private WarningValue PWarningValue()
        {
            string warnCode = this.PRegex(PWarningValueRegex);
            if (warnCode == null)
                return null;
            int warnCodeInt = int.Parse(warnCode);
            this.SkipSpaces();
            string warnAgent = this.PToken();
            if (warnAgent == null)
                return null;
            this.SkipSpaces();
            string warnText = this.PQuotedString();
            if (warnText == null)
                return null;
            return new WarningValue(warnCodeInt, warnAgent, warnText);
        }
        /// <summary>
        /// One Via header may carry several hops separated by commas, and each becomes a ViaParam.
        /// One malformed hop makes the whole header null.
        /// </summary>
        internal Header PVia()
        {
            ViaParam viaParam = this.PViaParm();
            if (viaParam == null)
                return null;
            List<ViaParam> viaParams = new List<ViaParam>();
            viaParams.Add(viaParam);
            while (this.PComma())
            {
                viaParam = this.PViaParm();
                if (viaParam == null)
                    return null;
                viaParams.Add(viaParam);
            }
            return new Via(viaParams);
        }
        private ViaParam PViaParm()
        {
            SendProtocol sentProtocol = this.PSentProtocol();
            if (sentProtocol == null)
                return null;
            this.SkipSpaces();
            OzTuple<string, int?> sentBy = this.PSentBy();
            if (sentBy == null)
                return null;
            List<ViaParams> viaParams = new List<ViaParams>();
            while (this.PSemi())
            {
                ViaParams viaParam = this.PViaParams();
                if (viaParam == null)
                    return null;
                viaParams.Add(viaParam);
            }
            return new ViaParam(sentProtocol, sentBy, viaParams);
        }

        #region Ipv6 impl.
        /// <summary>
        /// A bracketed IPv6 literal is read with a character set that includes ':', and it is
        /// returned with its brackets, so '[::1]' stays '[::1]'. Other hosts use the same set
        /// without ':', which leaves a following ':port' for PSentBy. A missing ']' returns null.
        /// </summary>
        public string PHost()
        {
            if (this.PChar('['))
            {
                string ip = this.PRegex(PHostRegex1);
                if (!this.PChar(']'))
                    return null;
                return "[" + ip + "]";
            }
            return this.PRegex(PHostRegex2);
        }
        #endregion

        /// <summary>
        /// The port is optional, but a colon must be followed by a number. 'host:5060' gives (host,
        /// 5060), 'host' gives (host, null), and 'host:x' returns null.
        /// </summary>
        private OzTuple<string, int?> PSentBy()
        {
            //host [ COLON port ]
            string host = this.PHost();
            if (this.PColon())
            {
                int? port = this.PInt();
                if (!port.HasValue)
                    return null;
                return new OzTuple<string, int?>(host, port);
            }
            return new OzTuple<string, int?>(host, null);
        }

        /// <summary>
        /// Spaces before and after the colon are consumed only when the colon is present. Otherwise
        /// the position saved before the leading spaces is restored.
        /// </summary>
        private bool PColon()
        {
            this.PushIndex();
            this.SkipSpaces();
            if (this.PChar(':'))
            {
                this.ThrowIndex();
                this.SkipSpaces();
                return true;
            }
            this.PopIndex();
            return false;
        }
        //sent-prto = protocol-name SLASH protocol-version SLASH transport
        private SendProtocol PSentProtocol()
        {
            // Reads three tokens separated by slashes, and the transport token is handed to
            // Transport.CreateTransport. Because PSlash allows spaces around each slash, 'SIP /
            // 2.0 / TCP' is accepted like 'SIP/2.0/TCP'.
            string protocol = this.PToken();
            if (protocol == null)
                return null;
            if (!this.PSlash())
                return null;
            string version = this.PToken();
            if (!this.PSlash())
                return null;
            if (version == null)
                return null;
            string strTransport = this.PToken();
            if (strTransport == null)
                return null;
            return new SendProtocol(protocol, version, Transport.CreateTransport(strTransport));
        }
        /// <summary>
        /// Same save-and-restore pattern as PColon. It is used by Via, Server and Content-Type.
        /// </summary>
        internal bool PSlash()
        {
            this.PushIndex();
            this.SkipSpaces();
            if (this.PChar('/'))
            {
                this.ThrowIndex();
                this.SkipSpaces();
                return true;
            }
            this.PopIndex();
            return false;
        }
        /// <summary>
        /// Ttl takes one to three digits; maddr, received and branch each take a token. Any other
        /// name goes to PGenericParam and keeps its own name. Example: 'ttl=16' gives (Ttl, '16'),
        /// and 'rport' gives a generic parameter with a null value.
        /// </summary>
        private ViaParams PViaParams()
        {
            if (this.PString("ttl"))
            {
                if (!this.PEqual())
                    return null;
                string ttl = this.PRegex(PViaParamsRegex);
                if (ttl == null)
                    return null;
                return new ViaParams(ViaParamsType.Ttl, ttl);
            }
            else if (this.PString("maddr"))
            {
                if (!this.PEqual())
                    return null;
                string server = this.PToken();
                if (server == null)
                    return null;
                return new ViaParams(ViaParamsType.MAddr, server);
            }
            else if (this.PString("received"))
            {
                if (!this.PEqual())
                    return null;
                string ipAddress = this.PToken();
                if (ipAddress == null)
                    return null;
                return new ViaParams(ViaParamsType.Received, ipAddress);
            }
            else if (this.PString("branch"))
            {
                if (!this.PEqual())
                    return null;
                string branchid = this.PToken();
                if (branchid == null)
                    return null;
                return new ViaParams(ViaParamsType.Branch, branchid);
            }
            GenericParam genericParam = this.PGenericParam();
            if (genericParam == null)
                return null;
            return new ViaParams(genericParam.Name, genericParam.Value);
        }
        /// <summary>
        /// The whole rest of the line is kept as the value, without splitting it into products or
        /// comments.
        /// </summary>
        internal Header PUserAgent()
        {
            //User-Agent = Server
            string server = this.PGetLine();
            if (server == null)
                return null;
            return new UserAgentHeader(server);
        }
        /// <summary>
        /// At least one option tag is required, with more separated by commas; one bad tag rejects
        /// the header.
        /// </summary>
        internal Header PUnsupported()
        {
            string optionTag = this.PToken();
            if (optionTag == null)
                return null;
            List<string> optionTags = new List<string>();
            optionTags.Add(optionTag);
            while (this.PComma())
            {
                optionTag = this.PToken();
                if (optionTag == null)
                    return null;
                optionTags.Add(optionTag);
            }
            return new Unsupported(optionTags);
        }
        /// <summary>
        /// Tries the name-addr form ('"Bob" &lt;sip:bob@host&gt;') first. If that fails, the
        /// position goes back and a bare addr-spec is read. The separator string uses doubled
        /// backslashes, so PAddrSpec builds the class '[^;\r\n]+'. That class stops a bare URI at
        /// the first semicolon or line end and leaves ';tag=...' for the parameter loop. The user
        /// part of whichever address was found is unescaped.
        /// </summary>
        internal Header PTo()
        {
            //To            =  ( "To" / "t" ) HCOLON
            //                 ( name-addr
            //                 / addr-spec ) *( SEMI to-param )
            this.PushIndex();
            NameAddress nameAddr = this.PNameAddr();
            AddrSpec addrSpec = null;
            if (nameAddr == null)
            {
                this.PopIndex();
                addrSpec = this.PAddrSpec(";\\r\\n");
                if (addrSpec == null)
                    return null;
            }
            else
            {
                this.ThrowIndex();
            }
            List<GenericParam> parameters = new List<GenericParam>();
            while (this.PSemi())
            {
                GenericParam parameter = this.PToParam();
                if (parameter == null)
                    return null;
                parameters.Add(parameter);
            }
            if (nameAddr != null)
            {
                if (nameAddr.AddrSpec != null)
                    nameAddr.AddrSpec.UnescapeUsername();
                return new To(nameAddr, parameters);
            }
            else
            {
                addrSpec.UnescapeUsername();
                return new To(addrSpec, parameters);
            }
        }
        /// <summary>
        /// 'tag=token' becomes a ToParam; any other parameter is generic. 'tag' without an equals
        /// sign returns null.
        /// </summary>
        private GenericParam PToParam()
        {
            if (this.PString("tag"))
            {
                if (!this.PEqual())
                    return null;
                string tag = this.PToken();
                if (tag == null)
                    return null;
                return new ToParam(tag);
            }
            return this.PGenericParam();
        }
        /// <summary>
        /// Example: '54.5 1.25' gives timestamp (54, 5) and delay (1, 25), because the digits after
        /// a dot are kept as an integer. The delay is read only when a space follows the timestamp.
        /// Without one, both delay values stay null.
        /// </summary>
        internal Header PTimestamp()
        {
            int? timestamp = this.PInt();
            int? decimalVal = null;
            int? delay = null;
            int? delayDecVal = null;
            if (!timestamp.HasValue)
                return null;
            if (this.PChar('.'))
                decimalVal = this.PInt();
            if (this.PChar(' '))
            {
                this.SkipSpaces();
                delay = this.PInt();
                if (this.PChar('.'))
                    delayDecVal = this.PInt();
            }
            return new Timestamp(new OzTuple<int, int?>(timestamp.Value, decimalVal),
                new OzTuple<int?, int?>(delay, delayDecVal));
        }
        /// <summary>
        /// An empty value, with CR or LF right after the colon and spaces, gives a Supported header
        /// with no options. Otherwise one or more comma-separated tokens are required.
        /// </summary>
        internal Header PSupported()
        {
            if (this.IsChar('\r') || this.IsChar('\n'))
                return new Supported(new List<string>());
            string option = this.PToken();
            if (option == null)
                return null;
            List<string> options = new List<string>();
            options.Add(option);
            while (this.PComma())
            {
                option = this.PToken();
                if (option == null)
                    return null;
                options.Add(option);
            }
            return new Supported(options);
        }
        /// <summary>
        /// An empty subject is allowed; otherwise the rest of the line is the subject.
        /// </summary>
        internal Header PSubject()
        {
            if (this.IsChar('\r') || this.IsChar('\n'))
                return new Subject("");
            return new Subject(this.PGetLine());
        }
        /// <summary>
        /// Returns null whenever PServerVals does, so the header is then left to the extensions.
        /// </summary>
        internal Header PServer()
        {
            IEnumerable<ServerVal> serverVals = this.PServerVals();
            if (serverVals == null)
                return null;
            return new ServerHeader(serverVals);
        }
        /// <summary>
        /// A value starting with '(' is a comment; otherwise it is a product token with an optional
        /// '/version'.
        /// </summary>
        private ServerVal PServerVal()
        {
            if (this.IsChar('('))
            {
                return new ServerVal(this.PComment());
            }
            string productItem = this.PToken();
            string version = null;
            if (this.PSlash())
                version = this.PToken();
            return new ServerVal(productItem, version);
        }
        /// <summary>
        /// Reads product items and parenthesised comments separated by spaces. At least one space
        /// must follow the first item, or null is returned. Example: 'Srv/1.0 (test)' gives
        /// ServerVal('Srv', '1.0') and a comment value '(test)'.
        /// </summary>
        private IEnumerable<ServerVal> PServerVals()
        {
            List<ServerVal> serverVals = new List<ServerVal>();
            ServerVal serverVal = this.PServerVal();
            if (serverVal == null)
                return null;
            serverVals.Add(serverVal);
            if (!this.IsChar(' '))
                return null;
            while (this.PChar(' '))
            {
                this.SkipSpaces();
                serverVal = this.PServerVal();
                serverVals.Add(serverVal);
            }
            return serverVals;
        }
        /// <summary>
        /// Reads one parenthesised comment, allowing a nested comment right after the first run of
        /// text, and rebuilds the result with its parentheses. Example: '(a(b))' reads 'a',
        /// recurses for '(b)', consumes the outer ')' and returns '(a(b))'. An empty '()' returns
        /// null because the text pattern needs at least one character.
        /// </summary>
        internal string PComment()
        {
            if (!this.PChar('('))
                return null;
            string comment = this.PRegex(PCommentRegex);
            if (comment == null)
                return null;
            if (this.IsChar('('))
                comment += this.PComment();
            this.PChar(')');
            return "(" + comment + ")";
        }
        /// <summary>
        /// A comma-separated list of route entries; one bad entry rejects the header.
        /// </summary>
        internal Header PRoute()
        {
            RouteParam routeParam = this.PRouteParam();
            if (routeParam == null)
                return null;
            List<RouteParam> routeParams = new List<RouteParam>();
            routeParams.Add(routeParam);
            while (this.PComma())
            {
                routeParam = this.PRouteParam();
                if (routeParam == null)
                    return null;
                routeParams.Add(routeParam);
            }
            return new Route(routeParams);
        }
        /// <summary>
        /// Each route entry must be a name-addr in angle brackets, so a bare URI returns null here.
        /// Generic parameters may follow.
        /// </summary>
        private RouteParam PRouteParam()
        {
            NameAddress nameAddress = this.PNameAddr();
            if (nameAddress == null)
                return null;
            List<GenericParam> genericParams = new List<GenericParam>();
            while (this.PSemi())
            {
                GenericParam genericParam = this.PGenericParam();
                if (genericParam == null)
                    return null;
                genericParams.Add(genericParam);
            }
            return new RouteParam(nameAddress, genericParams);
        }
        /// <summary>
        /// Example: '120 (busy);duration=60' gives 120 seconds, the comment '(busy)' and one
        /// RetryParam of 60. A missing number returns null.
        /// </summary>
        internal Header PRetryAfter()
        {
            //Retry-After  =  "Retry-After" HCOLON delta-seconds
            //                [ comment ] *( SEMI retry-param )
            int? deltaSec = this.PInt();
            if (!deltaSec.HasValue)
                return null;
            this.SkipSpaces();
            string comment = null;
            if (this.IsChar('('))
                comment = this.PComment();
            List<GenericParam> retryParams = new List<GenericParam>();
            while (this.PSemi())
            {
                GenericParam retryParam = this.PRetryParam();
                if (retryParam == null)
                    return null;
                retryParams.Add(retryParam);
            }
            return new RetryAfter(deltaSec.Value, comment, retryParams);
        }

        /// <summary>
        /// 'duration' needs '=' and an integer; other names become generic parameters.
        /// </summary>
        private GenericParam PRetryParam()
        {
            if (this.PString("duration"))
            {
                if (!this.PEqual())
                    return null;
                int? duration = this.PInt();
                if (!duration.HasValue)
                    return null;
                return new RetryParam(duration.Value);
            }
            return this.PGenericParam();
        }
        /// <summary>
        /// At least one option tag, with more after commas.
        /// </summary>
        internal Header PRequire()
        {
            string optionTag = this.PToken();
            if (optionTag == null)
                return null;
            List<string> optionTags = new List<string>();
            optionTags.Add(optionTag);
            while (this.PComma())
            {
                optionTag = this.PToken();
                if (optionTag == null)
                    return null;
                optionTags.Add(optionTag);
            }
            return new Require(optionTags);
        }
        /// <summary>
        /// Works like PTo, but the bare-URI separators are ',\r\n' without ';', so text such as
        /// ';x=1' after a bare URI becomes part of the address. A bare address is stored as the
        /// string from SIPStringPart, while a name-addr is stored as the object.
        /// </summary>
        internal Header PReplyTo()
        {
            // Reply-To =  "Reply-To" HCOLON rplyto-spec
            this.PushIndex();
            NameAddress nameAddr = this.PNameAddr();
            AddrSpec addrSpec = null;
            if (nameAddr == null)
            {
                this.PopIndex();
                addrSpec = this.PAddrSpec(",\\r\\n");
                if (addrSpec == null)
                    return null;
            }
            else
            {
                this.ThrowIndex();
            }
            List<GenericParam> parameters = new List<GenericParam>();
            while (this.PSemi())
            {
                GenericParam parameter = this.PGenericParam();
                if (parameter == null)
                    return null;
                parameters.Add(parameter);
            }
            if (nameAddr != null)
                return new ReplyTo(nameAddr, parameters);
            else
                return new ReplyTo(addrSpec.SIPStringPart(), parameters);
        }
        /// <summary>
        /// One or more rec-route entries separated by commas; a malformed entry rejects the whole
        /// header.
        /// </summary>
        internal Header PRecordRoute()
        {
            //Record - Route = "Record-Route" HCOLON rec-route *(COMMA rec-route)
            RecRoute recRoute = this.PRecRoute();
            if (recRoute == null)
                return null;
            List<RecRoute> recRoutes = new List<RecRoute>();
            recRoutes.Add(recRoute);
            while (this.PComma())
            {
                recRoute = this.PRecRoute();
                if (recRoute == null)
                    return null;
                recRoutes.Add(recRoute);
            }
            return new RecordRoute(recRoutes);
        }
        /// <summary>
        /// Like PRouteParam, an entry must use angle brackets, and generic parameters may follow
        /// it.
        /// </summary>
        private RecRoute PRecRoute()
        {
            NameAddress nameAddress = this.PNameAddr();
            if (nameAddress == null)
                return null;
            List<GenericParam> genericParams = new List<GenericParam>();
            while (this.PSemi())
            {
                GenericParam genericParam = this.PGenericParam();
                if (genericParam == null)
                    return null;
                genericParams.Add(genericParam);
            }
            return new RecRoute(nameAddress, genericParams);
        }
        internal Header PProxyRequire()
        {
            //Proxy-Require =  "Proxy-Require" HCOLON option-tag
            //                 *(COMMA option-tag)
            string optionTag = this.PToken();
            if (optionTag == null)
                return null;
            List<string> optionTags = new List<string>();
            optionTags.Add(optionTag);
            while (this.PComma())
            {
                optionTag = this.PToken();
                if (optionTag == null)
                    return null;
                optionTags.Add(optionTag);
            }
            return new ProxyRequire(optionTags);
        }
        internal Header PProxyAuthenticate()
        {
            //Proxy-Authenticate  =  "Proxy-Authenticate" HCOLON challenge
            Challenge challenge = this.PChallange();
            if (challenge == null)
                return null;
            return new ProxyAuthenticate(challenge);
        }
        /// <summary>
        /// The four named values map to PriorityEnum values; any other token is kept as its text,
        /// and no token returns null.
        /// </summary>
        internal Header PPriority()
        {
            //Priority = "Priority" HCOLON priority-value
            //priority-value=  "emergency" / "urgent" / "normal"
            //              / "non-urgent" / other-priority
            if (this.PString("emergency"))
                return new Priority(new PriorityValue(PriorityEnum.Emergency));
            else if (this.PString("urgent"))
                return new Priority(new PriorityValue(PriorityEnum.Urgent));
            else if (this.PString("normal"))
                return new Priority(new PriorityValue(PriorityEnum.Normal));
            else if (this.PString("non-urgent"))
                return new Priority(new PriorityValue(PriorityEnum.NonUrgent));
            string otherPriority = this.PToken();
            if (otherPriority == null)
                return null;
            return new Priority(new PriorityValue(otherPriority));
        }
        /// <summary>
        /// The rest of the line is the value; no format is checked.
        /// </summary>
        internal Header POrganization()
        {
            return new Organization(this.PGetLine());
        }
        /// <summary>
        /// Null when no digits follow the colon.
        /// </summary>
        internal Header PMinExpires()
        {
            //Min-Expires = "Min-Expires" HCOLON delta-seconds
            //"Min-Expires" HCOLON delta-seconds
            int? deltaSeconds = this.PInt();
            if (deltaSeconds.HasValue)
                return new MinExpires(deltaSeconds.Value);
            return null;
        }
        /// <summary>
        /// '1.0' gives MIMEVersion(1, 0). Both numbers and the dot between them are required.
        /// </summary>
        internal Header PMIMEVersion()
        {
            int? a = this.PInt();
            if (!this.PChar('.'))
                return null;
            int? b = this.PInt();
            if (a.HasValue && b.HasValue)
                return new MIMEVersion(a.Value, b.Value);
            return null;
        }
        /// <summary>
        /// Null when no digits follow.
        /// </summary>
        internal Header PMaxForwards()
        {
            //Max-Forwards = "Max-Forwards" HCOLON 1 * DIGIT
            int? maxFwvd = this.PInt();
            if (maxFwvd.HasValue)
                return new MaxForwards(maxFwvd.Value);
            return null;
        }
        /// <summary>
        /// Each Call-ID is read as a token, with more separated by commas.
        /// </summary>
        internal Header PInReplyTo()
        {
            //In-Reply-To =  "In-Reply-To" HCOLON callid
            //*(COMMA callid)
            string callId = this.PToken();
            if (callId == null)
                return null;
            List<string> callIds = new List<string>();
            callIds.Add(callId);
            while (this.PComma())
            {
                callId = this.PToken();
                if (callId == null)
                    return null;
                callIds.Add(callId);
            }
            return new InReplyTo(callIds);
        }
        /// <summary>
        /// Same flow as PTo: name-addr first, then a bare addr-spec stopped by ';' or line end. The
        /// user part is unescaped, and the parameters go through PFromParam.
        /// </summary>
        internal Header PFrom()
        {
            this.PushIndex();
            NameAddress nameAddr = this.PNameAddr();
            AddrSpec addrSpec = null;
            if (nameAddr == null)
            {
                this.PopIndex();
                addrSpec = this.PAddrSpec(";\\r\\n");
                if (addrSpec == null)
                    return null;
            }
            else
            {
                this.ThrowIndex();
            }
            List<GenericParam> parameters = new List<GenericParam>();
            while (this.PSemi())
            {
                GenericParam parameter = this.PFromParam();
                if (parameter == null)
                    return null;
                parameters.Add(parameter);
            }
            if (nameAddr != null)
            {
                if (nameAddr.AddrSpec != null)
                    nameAddr.AddrSpec.UnescapeUsername();
                return new From(nameAddr, parameters);
            }
            else
            {
                addrSpec.UnescapeUsername();
                return new From(addrSpec, parameters);
            }
        }
        /// <summary>
        /// 'tag' without an equals sign returns null instead of falling back to a generic
        /// parameter, and that rejects the whole From header.
        /// </summary>
        private GenericParam PFromParam()
        {
            if (this.PString("tag"))
            {
                if (this.PEqual())
                {
                    string tag = this.PToken();
                    if (tag == null)
                        return null;
                    return new FromParam(tag);
                }
                return null;
            }
            return this.PGenericParam();
        }
        /// <summary>
        /// Null when no digits follow.
        /// </summary>
        internal Header PExpires()
        {
            //Expires   =  "Expires" HCOLON delta-seconds
            int? deltaSec = this.PInt();
            if (deltaSec.HasValue)
                return new ExpiresHeader(deltaSec.Value);
            return null;
        }
        /// <summary>
        /// One or more error URIs separated by commas; a bad one rejects the header.
        /// </summary>
        internal Header PErrorInfo()
        {
            //Error-Info  =  "Error-Info" HCOLON error-uri *(COMMA error-uri)
            ErrorUri error = this.PErrorUri();
            if (error == null)
                return null;
            List<ErrorUri> errors = new List<ErrorUri>();
            errors.Add(error);
            while (this.PComma())
            {
                error = this.PErrorUri();
                if (error == null)
                    return null;
                errors.Add(error);
            }
            return new ErrorInfo(errors);
        }
        /// <summary>
        /// Example: '&lt;sip:busy@host&gt;;x=1' reads the URI with PUri, whose pattern stops at
        /// '&gt;', then the closing bracket, then generic parameters.
        /// </summary>
        private ErrorUri PErrorUri()
        {
            //error-uri = LAQUOT absoluteURI RAQUOT * (SEMI generic-param)
            this.SkipSpaces();
            if (!this.PChar('<'))
                return null;
            string uri = this.PUri();
            if (uri == null)
                return null;
            if (!this.PChar('>'))
                return null;
            List<GenericParam> paramList = new List<GenericParam>();
            while (this.PSemi())
            {
                GenericParam param = this.PGenericParam();
                if (param == null)
                    return null;
                paramList.Add(param);
            }
            return new ErrorUri(uri, paramList);
        }
        /// <summary>
        /// Expects the invariant culture RFC 1123 pattern: day name, day, month, year, time and
        /// GMT. When TryParseExact fails, time holds default(DateTime), and a Date header is still
        /// returned with that value. PDate never returns null.
        /// </summary>
        internal Header PDate()
        {
            string date = this.PGetLine();
            string format = CultureInfo.InvariantCulture.DateTimeFormat.RFC1123Pattern;
            IFormatProvider provider = CultureInfo.InvariantCulture;
            DateTime time;
            DateTime.TryParseExact(date, format, provider, DateTimeStyles.None, out time);
            return new Date(time);
        }
        /// <summary>
        /// '314159 INVITE' gives sequence 314159 and method INVITE. The method goes through the
        /// same PMethod rules as the request line, extensions included. A missing number returns
        /// null.
        /// </summary>
        internal Header PCSeq()
        {
            int? sequence = this.PInt();
            if (!sequence.HasValue)
                return null;
            this.SkipWhiteSpaces();
            Method method = this.PMethod();
            return new CSeq(sequence.Value, method);
        }
        /// <summary>
        /// Parameter values may be quoted or plain tokens. 'application/sdp;charset="utf-8"' and
        /// 'application/sdp;charset=utf-8' both yield the parameter charset='utf-8', because
        /// PQuotedString drops the quotes.
        /// </summary>
        internal Header PContentType()
        {
            //media-type = m-type SLASH m-subtype *(SEMI m-parameter)
            //m-type     = discrete-type / composite-type
            //discrete-type    = "text" / "image" / "audio" / "video" / "application" / extension-token
            //composite-type    = "message" / "multipart" / extension-token

            string type = this.PToken();
            if (type == null)
                return null;
            if (!this.PSlash())
                return null;
            string subtype = this.PToken();
            if (subtype == null)
                return null;
            List<GenericParam> paramList = new List<GenericParam>();
            while (this.PSemi())
            {
                string attribute = this.PToken();
                if (attribute == null)
                    return null;
                if (!this.PEqual())
                    return null;
                string value = this.PQuotedString();
                if (value == null)
                    value = this.PToken();
                if (value == null)
                    return null;
                paramList.Add(new GenericParam(attribute, value));
            }
            return new ContentType(new VoIPMediaType(type, subtype, paramList));
        }
        /// <summary>
        /// Null when no digits follow. The value feeds ParseFunction's body length.
        /// </summary>
        internal Header PContentLength()
        {
            int? length = this.PInt();
            if (length.HasValue)
                return new ContentLength(length.Value);
            return null;
        }
        /// <summary>
        /// One or more language tags separated by commas.
        /// </summary>
        internal Header PContentLanguage()
        {
            //Content-Language =  "Content-Language" HCOLON
            //language-tag *(COMMA language-tag)
            LanguageTag langTag = this.PLanguageTag();
            if (langTag == null)
                return null;
            List<LanguageTag> langTags = new List<LanguageTag>();
            langTags.Add(langTag);
            while (this.PComma())
            {
                LanguageTag currLangTag = this.PLanguageTag();
                if (currLangTag == null)
                    return null;
                langTags.Add(currLangTag);
            }
            return new ContentLanguage(langTags);
        }
        /// <summary>
        /// The primary tag and each subtag after '-' are read as tokens. The 1*8ALPHA lengths in
        /// the grammar comment are not limited here.
        /// </summary>
        private LanguageTag PLanguageTag()
        {
            //language-tag =  primary-tag *( "-" subtag )
            //primary-tag =  1*8ALPHA
            //subtag = 1*8ALPHA
            string primaryTag = this.PToken();
            if (primaryTag == null)
                return null;
            List<string> subTags = new List<string>();
            while (this.PChar('-'))
            {
                string subTag = this.PToken();
                if (subTag == null)
                    return null;
                subTags.Add(subTag);
            }
            return new LanguageTag(primaryTag, subTags);
        }
        /// <summary>
        /// One or more content codings separated by commas.
        /// </summary>
        internal Header PContentEncoding()
        {
            string contentEncoding = this.PToken();
            if (contentEncoding == null)
                return null;
            List<string> contentEncodings = new List<string>();
            contentEncodings.Add(contentEncoding);
            while (this.PComma())
            {
                contentEncoding = this.PToken();
                if (contentEncoding == null)
                    return null;
                contentEncodings.Add(contentEncoding);
            }

            return new ContentEncoding(contentEncodings);
        }
        /// <summary>
        /// Parses a comma, while skipping all possible space characters before and after it
        /// </summary>
        /// <returns>true if a comma is found, else false</returns>
        public bool PComma()
        {
            // Spaces are skipped even when no comma follows. A list loop that ends because this
            // returned false has therefore already consumed trailing spaces.
            this.SkipSpaces();
            bool res = this.PChar(',');
            this.SkipSpaces();
            return res;
        }
        /// <summary>
        /// Render, session, icon and alert become DispType values; any other token is kept as a
        /// string through the string constructor. Example: 'session;handling=required' gives
        /// DispType.Session with one generic parameter.
        /// </summary>
        internal Header PContentDisposition()
        {
            //Content-Disposition   =  "Content-Disposition" HCOLON
            //                          disp-type *( SEMI disp-param )
            //disp-type             =  "render" / "session" / "icon" / "alert"
            //                       / disp-extension-token
            DispType dispType = DispType.Extension;
            string dispString = null;
            if (this.PString("render"))
            {
                dispType = DispType.Render;
                dispString = "render";
            }
            else if (this.PString("session"))
            {
                dispType = DispType.Session;
                dispString = "session";
            }
            else if (this.PString("icon"))
            {
                dispType = DispType.Icon;
                dispString = "icon";
            }
            else if (this.PString("alert"))
            {
                dispType = DispType.Alert;
                dispString = "alert";
            }
            else
            {
                dispString = this.PToken();
                if (dispString == null)
                    return null;
            }

            List<GenericParam> dispParams = new List<GenericParam>();
            while (this.PSemi())
            {
                GenericParam dispParam = this.PGenericParam();
                if (dispParam == null)
                    return null;
                dispParams.Add(dispParam);
            }
            if (dispType == DispType.Extension)
                return new ContentDisposition(dispString, dispParams);
            return new ContentDisposition(dispType, dispParams);
        }
        /// <summary>
        /// A '*' alone gives a wildcard Contact with no entries. Otherwise each comma-separated
        /// entry has its user part unescaped as it is read, and one bad entry rejects the header.
        /// </summary>
        internal Header PContact()
        {
            #region QualityValues
            /// Contact        =  ("Contact" / "m" ) HCOLON
            ///                   ( STAR / (contact-param *(COMMA contact-param)))
            /// contact-param  =  (name-addr / addr-spec) *(SEMI contact-params)
            /// name-addr      =  [ display-name ] LAQUOT addr-spec RAQUOT
            /// contact-params =  c-p-q  / c-p-expires
            ///                   / contact-extension
            /// c-p-q          =  "q" EQUAL qvalue
            /// c-p-expires    =  "expires" EQUAL delta-seconds
            /// contact-extension =  generic-param
            /// delta-seconds  =  1*DIGIT
            #endregion
            this.SkipSpaces();
            if (this.PChar('*'))
                return new Contact();
            ContactParam contactParam = this.PContactParam();
            if (contactParam == null)
                return null;
            contactParam.UnescapeUsername();
            List<ContactParam> contactParams = new List<ContactParam>();
            contactParams.Add(contactParam);
            while (this.PComma())
            {
                contactParam = this.PContactParam();
                if (contactParam == null)
                    return null;
                contactParam.UnescapeUsername();
                contactParams.Add(contactParam);
            }
            return new Contact(contactParams);
        }
        /// <summary>
        /// Name-addr is tried first. A bare URI stops at a comma, semicolon, CR or LF, because the
        /// doubled backslashes make the class '[^\,\;\r\n]+'. So 'sip:a@h;expires=60, sip:b@h'
        /// splits into two entries, the first carrying its parameter.
        /// </summary>
        private ContactParam PContactParam()
        {
            this.PushIndex();
            AddrSpec addrSpec = null;
            NameAddress nameAddr = this.PNameAddr();
            if (nameAddr == null)
            {
                this.PopIndex();
                addrSpec = this.PAddrSpec("\\,\\;\\r\\n");
                this.SkipSpaces();
                if (addrSpec == null)
                    return null;
            }
            else
            {
                this.ThrowIndex();
            }
            List<GenericParam> parameters = new List<GenericParam>();
            while (this.PSemi())
            {
                GenericParam parameter = this.PContactParams();
                if (parameter == null)
                    return null;
                parameters.Add(parameter);
            }
            if (nameAddr != null)
                return new ContactParam(nameAddr, parameters);
            else
                return new ContactParam(addrSpec, parameters);
        }

        /// <summary>
        /// Same save-and-restore pattern as PColon. Every parameter loop in this parser runs on it.
        /// </summary>
        public bool PSemi()
        {
            this.PushIndex();
            this.SkipSpaces();
            if (this.PChar(';'))
            {
                this.ThrowIndex();
                this.SkipSpaces();
                return true;
            }
            this.PopIndex();
            return false;
        }
        #region Only called from PContact
        /// <summary>
        /// 'q=...' goes to PQvalue and 'expires=...' to CpExpires; anything else becomes a generic
        /// parameter. Example: 'expires=3600' gives CpExpires(3600).
        /// </summary>
        private GenericParam PContactParams()
        {
            if (this.PChar('q') && this.PChar('='))
            {
                return this.PQvalue();
            }
            if (this.PString("expires") && this.PChar('='))
            {
                int? expires = this.PInt();
                if (expires.HasValue)
                    return new CpExpires(expires.Value);
                return null;
            }
            return this.PGenericParam();
        }
        /// <summary>
        /// see suite 3.3.1 for description
        /// </summary>
        /// <returns>CpqParam</returns>
        private CpqParam PQvalue()
        {
            /// see RFC 3261 suite 25.1 for qvalue parameters
            /// that is the exectly the reason, why the following codel looks like
            /// this and why the parameters are as they are
            if (this.PChar('0'))
            {
                // Example: '0.85' gives CpqParam('0.85', 0, 85), '0' gives ('0', 0, null), and
                // '1.000' gives ('1.000', 1, 0). After '1.' only zeros are read, so the value
                // stays at or below 1.
                if (this.PChar('.'))
                {
                    string afterDot = this.PRegex(PQvalueRegex1);
                    if (afterDot == null)
                        return null;
                    return new CpqParam("0." + afterDot, 0, int.Parse(afterDot));
                }
                return new CpqParam("0", 0, null);
            }
            if (this.PChar('1'))
            {
                if (this.PChar('.'))
                {
                    string afterDot = this.PRegex(PQvalueRegex2);
                    if (afterDot == null)
                        return null;
                    return new CpqParam("1." + afterDot, 1, int.Parse(afterDot));
                }
                return new CpqParam("1", 1, null);
            }
            return null;
        }
        #endregion

        public GenericParam PGenericParam()
        {
            string paramName = this.PToken();
            if (paramName == null)
                return null;
            string paramValue = null;
            if (this.PEqual())
            {
                paramValue = this.PQuotedString();
                if (paramValue == null)
                {
                    paramValue = this.PHost();
                    if (paramValue == null)
                    {
                        paramValue = this.PToken();
                        if (paramValue == null)
                            return null;
                    }
                }
            }
            return new GenericParam(paramName, paramValue);
        }
        /// <summary>
        /// Same save-and-restore pattern as PColon: spaces around '=' are taken only when the sign
        /// is present.
        /// </summary>
        public bool PEqual()
        {
            this.PushIndex();
            this.SkipSpaces();
            if (this.PChar('='))
            {
                this.ThrowIndex();
                this.SkipSpaces();
                return true;
            }
            this.PopIndex();
            return false;
        }
        /// <summary>
        /// Reads an optional display name, then '&lt;', an addr-spec stopped by '&gt;', and the
        /// closing '&gt;'. Without '&lt;' it returns null, which lets To, From, Contact and
        /// Reply-To fall back to a bare URI. The display name is unescaped on every NameAddress
        /// built here.
        /// </summary>
        public NameAddress PNameAddr(bool unescape = false)
        {
            this.SkipSpaces();
            string displayName = this.PDisplayName('<');
            if (!this.PChar('<'))
                return null;
            AddrSpec addrSpec = this.PAddrSpec(">", unescape);
            if (addrSpec == null)
                return null;
            this.PChar('>');
            NameAddress nameAddress = new NameAddress(displayName, addrSpec);
            nameAddress.UnescapeDisplayName();
            return nameAddress;
        }
        /// <summary>
        /// A quoted name is read first. Unquoted text up to endChar is then trimmed, and when it is
        /// non-empty it replaces the quoted value. Example: '"Alice" &lt;sip:...&gt;' keeps
        /// 'Alice', 'Bob &lt;sip:...&gt;' gives 'Bob', and '&lt;sip:...&gt;' gives null. An
        /// unterminated quote returns null.
        /// </summary>
        private string PDisplayName(char endChar)
        {
            string displayName = null;
            if (this.PChar('\"'))
            {
                string displayNameInQuotes = this.PRegex(PDisplayNameRegex);
                if (!this.PChar('\"'))
                    return null;
                displayName = displayNameInQuotes;
            }
            this.SkipSpaces();
            string result = this.PUntil(endChar).Trim();
            if (result != "")
                displayName = result;
            return displayName;
        }
        #region AddrSpec
        /// <summary>
        /// For sip: and sips:, the characters up to any separator are read and the scheme is put
        /// back in front before AddrSpecParser.Parse; other schemes use the generic URI pattern.
        /// Separators is inserted into a regex character class, so it must be written in regex
        /// syntax.
        /// </summary>
        public AddrSpec PAddrSpec(string separators, bool unescape = false)
        {
            if (this.PString("sip:"))
            {
                string data = this.PRegex("[^" + separators + "]+");
                return AddrSpecParser.Parse("sip:" + data, unescape);
            }
            else if (this.PString("sips:"))
            {
                string data = this.PRegex("[^" + separators + "]+");
                return AddrSpecParser.Parse("sips:" + data, unescape);
            }
            return AddrSpecParser.Parse(this.PUri(), unescape);
        }
        private List<UriHeader> PUriHeaders()
        {
            return null;
        }
        private UriHeader PUriHeader()
        {
            return null;
        }
        private List<UriParameter> PUriParameters()
        {
            List<UriParameter> uriParams = new List<UriParameter>();
            while (this.PChar(';'))
            {
                UriParameter uriParam = this.PUriParameter();
                if (uriParam != null)
                    uriParams.Add(uriParam);
            }
            return uriParams;
        }
        private UriParameter PUriParameter()
        {
            if (this.PString("transport="))
            {
                string transportValue = this.PToken();
                if (transportValue == null)
                    return null;
                return new UriParameter("transport", transportValue);
            }
            else if (this.PString("user="))
            {
                string userValue = this.PToken();
                if (userValue == null)
                    return null;
                return new UriParameter("user", userValue);
            }
            else if (this.PString("method="))
            {
                string methodValue = this.PToken();
                if (methodValue == null)
                    return null;
                return new UriParameter("method", methodValue);
            }
            else if (this.PString("ttl="))
            {
                string ttlValue = this.PToken();
                if (ttlValue == null)
                    return null;
                return new UriParameter("ttl", ttlValue);
            }
            else if (this.PString("maddr="))
            {
                string maddrValue = this.PToken();
                if (maddrValue == null)
                    return null;
                return new UriParameter("maddr", maddrValue);
            }
            else if (this.PString("lr"))
            {
                return new UriParameter("lr", null);
            }
            string paramName = this.PToken();
            if (this.IsChar('='))
            {
                this.PChar('=');
                string paramValue = this.PToken();
                if (paramValue == null)
                    return null;
                return new UriParameter(paramName, paramValue);
            }
            return new UriParameter(paramName, null);
        }
        /// <summary>
        /// One or more info entries separated by commas; a bad one rejects the header.
        /// </summary>
        internal Header PCallInfo()
        {
            //Call-Info = "Call-Info" HCOLON info *(COMMA info)
            Info info = this.PInfo();
            if (info == null)
                return null;
            List<Info> infos = new List<Info>();
            infos.Add(info);
            while (this.PComma())
            {
                info = this.PInfo();
                if (info == null)
                    return null;
                infos.Add(info);
            }
            return new CallInfoHeader(infos);
        }
        /// <summary>
        /// The URI is read between '&lt;' and '&gt;' with PUri, then zero or more parameters follow
        /// after semicolons.
        /// </summary>
        private Info PInfo()
        {
            //info = LAQUOT absoluteURI RAQUOT *( SEMI info-param)
            this.SkipSpaces();
            if (!this.PChar('<'))
                return null;
            string uri = this.PUri();
            if (!this.PChar('>'))
                return null;
            List<GenericParam> params_ = new List<GenericParam>();
            while (this.PSemi())
            {
                GenericParam param = this.PInfoParam();
                if (param == null)
                    return null;
                params_.Add(param);
            }
            return new Info(uri, params_);
        }
        /// <summary>
        /// The purpose values icon, info and card map to their types; any other token becomes
        /// Dynamic and keeps its text. Example: 'purpose=card' gives (Card, 'card').
        /// </summary>
        private GenericParam PInfoParam()
        {
            if (this.PString("purpose"))
            {
                if (!this.PEqual())
                    return null;
                string purposeValue = this.PToken();
                if (purposeValue == null)
                    return null;
                InfoParamType infoParamType = InfoParamType.Dynamic;
                switch (purposeValue)
                {
                    case "icon":
                        infoParamType = InfoParamType.Icon;
                        break;
                    case "info":
                        infoParamType = InfoParamType.Info;
                        break;
                    case "card":
                        infoParamType = InfoParamType.Card;
                        break;
                }
                return new InfoParam(infoParamType, purposeValue);
            }
            return this.PGenericParam();
        }
        #endregion
        /// <summary>
        /// The whole rest of the line is the Call-ID.
        /// </summary>
        internal Header PCallID()
        {
            return new CallID(this.PGetLine());
        }
        internal Header PAuthorization()
        {
            Credentials credentials = this.PCredentials();
            if (credentials == null)
                return null;
            return new Authorization(credentials);
        }
        internal Header PProxyAuthorization()
        {
            Credentials credentials = this.PCredentials();
            if (credentials == null)
                return null;
            return new ProxyAuthorization(credentials);
        }
        /// <summary>
        /// 'Digest' goes to the digest field list; any other scheme is read as a token followed by
        /// name=value parameters.
        /// </summary>
        private Credentials PCredentials()
        {
            if (this.PString("Digest"))
            {
                this.SkipSpaces();
                return this.PDigestResponse();
            }
            return this.POtherResponse();
        }
        /// <summary>
        /// One or more digest fields separated by commas; one bad field rejects the credentials.
        /// </summary>
        private Credentials PDigestResponse()
        {
            DigestElement element = this.PDigResp();
            if (element == null)
                return null;
            List<DigestElement> elements = new List<DigestElement>();
            elements.Add(element);
            while (this.PComma())
            {
                element = this.PDigResp();
                if (element == null)
                    return null;
                elements.Add(element);
            }
            return new Credentials("Digest", elements);
        }
        /// <summary>
        /// Username, realm, nonce, uri, response, cnonce and opaque set only the type and leave
        /// value null. That routes them to the shared '=' plus quoted-string step below. Qop and
        /// algorithm take a bare token, and nc takes one or more hex digits. Any other name is
        /// handed whole to PAuthParam. Example: 'username="bob"' gives (Username, 'bob'), and
        /// 'nc=00000001' gives (Nc, '00000001').
        /// </summary>
        private DigestElement PDigResp()
        {
            DigElementType? elementType = null;
            string value = null;
            if (this.PString("username"))
                elementType = DigElementType.Username;
            else if (this.PString("realm"))
                elementType = DigElementType.Realm;
            else if (this.PString("nonce"))
                elementType = DigElementType.Nonce;
            else if (this.PString("uri"))
                elementType = DigElementType.DigestUri;
            else if (this.PString("response"))
                elementType = DigElementType.DResponse;
            else if (this.PString("cnonce"))
                elementType = DigElementType.CNonce;
            else if (this.PString("opaque"))
                elementType = DigElementType.Opaque;
            else if (this.PString("qop"))
            {
                if (!this.PEqual())
                    return null;
                elementType = DigElementType.Qop;
                value = this.PToken();
                if (value == null)
                    return null;
            }
            else if (this.PString("nc"))
            {
                if (!this.PEqual())
                    return null;
                elementType = DigElementType.Nc;
                value = this.PRegex(PDigRespRegex);
                if (value == null)
                    return null;
            }
            else if (this.PString("algorithm"))
            {
                if (!this.PEqual())
                    return null;
                elementType = DigElementType.Algorithm;
                value = this.PToken();
                if (value == null)
                    return null;
            }
            else
                return this.PAuthParam();

            // Reached only for the quoted-value names, since the token and hex branches either set
            // value or have already returned null.
            if (value == null)
            {
                if (!this.PEqual())
                    return null;
                value = this.PQuotedString();
                if (value == null)
                    return null;
            }
            if (!elementType.HasValue)
                return null;
            return new DigestElement(elementType.Value, value);
        }
        /// <summary>
        /// An empty pair of quotes gives an empty string. Otherwise one or more characters up to
        /// the next double quote are read, and that quote must close the string. A backslash gets
        /// no special handling, so the first quote ends the value.
        /// </summary>
        public string PQuotedString()
        {
            if (!this.PChar('\"'))
                return null;
            if (this.IsChar('\"'))
            {
                this.PChar('\"');
                return "";
            }
            string quoted = this.PRegex(PQuotedStringRegex);
            if (quoted == null)
                return null;
            if (!this.PChar('\"'))
                return null;
            return quoted;
        }
        /// <summary>
        /// Reads name=value, where the value is a quoted string when the next character is a double
        /// quote and a token otherwise. A name without '=' returns null. Used by non-Digest schemes
        /// and for unknown Digest response fields.
        /// </summary>
        private DigestElement PAuthParam()
        {
            string paramValue = null;
            string paramName = this.PToken();
            if (paramName == null)
                return null;
            if (!this.PEqual())
                return null;
            if (this.IsChar('\"'))
                paramValue = this.PQuotedString();
            else
                paramValue = this.PToken();
            if (paramValue == null)
                return null;
            return new DigestElement(paramName, paramValue);
        }
        /// <summary>
        /// A scheme token followed by at least one auth parameter; more follow after commas.
        /// </summary>
        private Credentials POtherResponse()
        {
            string authSchema = this.PToken();
            if (authSchema == null)
                return null;
            this.SkipSpaces();
            DigestElement authParam = this.PAuthParam();
            if (authParam == null)
                return null;
            List<DigestElement> authParams = new List<DigestElement>();
            authParams.Add(authParam);
            while (this.PComma())
            {
                authParam = this.PAuthParam();
                if (authParam == null)
                    return null;
                authParams.Add(authParam);
            }
            return new Credentials(authSchema, authParams);
        }
        /// <summary>
        /// One or more fields separated by commas; any field PAinfo rejects makes the header null.
        /// </summary>
        internal Header PAuthenticationInfo()
        {
            DigestElement ainfo = this.PAinfo();
            if (ainfo == null)
                return null;
            List<DigestElement> ainfos = new List<DigestElement>();
            ainfos.Add(ainfo);
            while (this.PComma())
            {
                ainfo = this.PAinfo();
                if (ainfo == null)
                    return null;
                ainfos.Add(ainfo);
            }
            return new AuthenticationInfo(ainfos);
        }
        /// <summary>
        /// Nextnonce, rspauth and cnonce are quoted strings, qop is a token, and nc is exactly
        /// eight hex digits. Any other name returns null.
        /// </summary>
        private DigestElement PAinfo()
        {
            if (this.PString("nextnonce"))
            {
                if (!this.PEqual())
                    return null;
                string nextNonce = this.PQuotedString();
                if (nextNonce == null)
                    return null;
                return new DigestElement(DigElementType.NextNonce, nextNonce);
            }
            else if (this.PString("qop"))
            {
                if (!this.PEqual())
                    return null;
                string qop = this.PToken();
                if (qop == null)
                    return null;
                return new DigestElement(DigElementType.Qop, qop);
            }
            else if (this.PString("rspauth"))
            {
                if (!this.PEqual())
                    return null;
                string rspAuth = this.PQuotedString();
                if (rspAuth == null)
                    return null;
                return new DigestElement(DigElementType.RspAuth, rspAuth);
            }
            else if (this.PString("cnonce"))
            {
                if (!this.PEqual())
                    return null;
                string cnonce = this.PQuotedString();
                if (cnonce == null)
                    return null;
                return new DigestElement(DigElementType.CNonce, cnonce);
            }
            else if (this.PString("nc"))
            {
                if (!this.PEqual())
                    return null;
                string nc = this.PRegex(PAinfoRegex);
                if (nc == null)
                    return null;
                return new DigestElement(DigElementType.Nc, nc);
            }
            else
                return null;
        }
        /// <summary>
        /// If the first method cannot be read, the saved position is restored, the rest of the line
        /// is consumed and an empty Allow is returned. So 'Allow:' with no value still yields a
        /// header. Example: 'INVITE, ACK, BYE' gives three methods.
        /// </summary>
        internal Header PAllow()
        {
            this.PushIndex();
            Method method = this.PMethod();
            if (method == null)
            {
                this.PopIndex();
                if (this.PGetLine() == null)
                    return null;
                return new Allow(new List<Method>());
            }
            this.ThrowIndex();
            List<Method> methods = new List<Method>();
            methods.Add(method);
            while (this.PComma())
            {
                Method currMethod = this.PMethod();
                if (currMethod == null)
                    return null;
                methods.Add(currMethod);
            }
            return new Allow(methods);
        }
        internal Header PAlertInfo()
        {
            AlertParam alertParam = this.PAlertParam();
            if (alertParam == null)
                return null;
            List<AlertParam> alertParams = new List<AlertParam>();
            alertParams.Add(alertParam);
            while (this.PComma())
            {
                alertParam = this.PAlertParam();
                if (alertParam == null)
                    return null;
                alertParams.Add(alertParam);
            }
            return new AlertInfo(alertParams);
        }
        /// <summary>
        /// The URI is any text between '&lt;' and the first '&gt;', followed by generic parameters.
        /// </summary>
        private AlertParam PAlertParam()
        {
            this.SkipSpaces();
            if (!this.PChar('<'))
                return null;
            string uri = this.PRegex(PAlertParamRegex);
            if (uri == null)
                return null;
            if (!this.PChar('>'))
                return null;
            List<GenericParam> paramList = new List<GenericParam>();
            while (this.PSemi())
            {
                GenericParam param = this.PGenericParam();
                if (param == null)
                    return null;
                paramList.Add(param);
            }
            return new AlertParam(uri, paramList);
        }
        /// <summary>
        /// A run of non-whitespace characters, so a request URI ends at the space before the SIP
        /// version.
        /// </summary>
        private static readonly Regex PRequestUriRegex = new Regex("^[^\\s]+", RegexOptions.Compiled);
        /// <summary>
        /// Optional scheme with colon, optional '//' authority, then path, optional '?query' and
        /// '#fragment'. CR, LF, white space and '&gt;' end every part except the fragment, which
        /// stops only at '&gt;'. Example: 'tel:+1234&gt;' reads 'tel:+1234'.
        /// </summary>
        private static readonly Regex PUriRegex = new Regex(@"^^(([^:/?#\r\n\s\>]+):)?(//([^/?#\r\n\s\>]*))?([^?#\r\n\s\>]*)(\?([^#\r\n\s\>]*))?(#([^\>]*))?", RegexOptions.Compiled);
        #region Accept
        /// <summary>
        /// An empty value gives an AcceptLanguage with no entries; otherwise one or more
        /// comma-separated languages.
        /// </summary>
        internal Header PAcceptLanguage()
        {
            this.SkipSpaces();
            if (this.IsChar('\r') || this.IsChar('\n'))
                return new AcceptLanguage();
            Language language = this.PLanguage();
            if (language == null)
                return null;
            List<Language> languages = new List<Language>();
            languages.Add(language);
            while (this.PComma())
            {
                language = this.PLanguage();
                if (language == null)
                    return null;
                languages.Add(language);
            }
            return new AcceptLanguage(languages);
        }
        /// <summary>
        /// Example: 'en;q=0.8' gives range 'en' and one AcceptParam built from qvalue 0.8, because
        /// the range pattern stops at ';'.
        /// </summary>
        private Language PLanguage()
        {
            string mediarange = this.PRegex(PLanguageRegex);
            if (mediarange == null)
                return null;
            List<GenericParam> runtimeParams = new List<GenericParam>();
            while (this.PSemi())
            {
                GenericParam param = this.PAcceptParam();
                if (param == null)
                    return null;
                runtimeParams.Add(param);
            }
            return new Language(mediarange, runtimeParams);
        }
        internal Header PAccept()
        {
            //Accept         =  "Accept" HCOLON
            //                  [ accept-range *(COMMA accept-range) ]
            //accept-range   =  media-range *(SEMI accept-param)
            //media-range    =  ( "*/*"
            //                    / ( m-type SLASH "*" )
            //                    / ( m-type SLASH m-subtype )
            //                  ) *( SEMI m-parameter )
            //accept-param   =  ("q" EQUAL qvalue) / generic-param
            //accept-param has the same result as qvalue
            //===============================================
            //Empty accept header handled here
            this.SkipSpaces();
            // An empty Accept header, with CR or LF right after the colon, is valid and gives an
            // Accept with no ranges.
            if (this.IsChar('\r') || this.IsChar('\n'))
                return new Accept();
            //Accept specified
            //First is MUST!
            AcceptRange acceptRange = this.PAcceptRange();
            if (acceptRange == null)
                return null;
            List<AcceptRange> acceptRanges = new List<AcceptRange>();
            acceptRanges.Add(acceptRange);
            while (this.PComma())
            {
                acceptRange = this.PAcceptRange();
                if (acceptRange == null)
                    return null;
                acceptRanges.Add(acceptRange);
            }
            return new Accept(acceptRanges);
        }
        private AcceptRange PAcceptRange()
        {
            //media-range    =  ( "s/*"
            //                    / ( m-type SLASH "*" )
            //                    / ( m-type SLASH m-subtype )
            //                  ) *( SEMI m-parameter )
            string type = this.PRegex(PAcceptRangeRegex1);
            if (type == null)
                return null;
            if (!this.PChar('/'))
                return null;
            string subtype = this.PRegex(PAcceptRangeRegex2);
            if (subtype == null)
                return null;
            List<GenericParam> runtimeParameters = new List<GenericParam>();
            while (this.PSemi())
            {
                GenericParam parameter = this.PGenericParam();
                if (parameter == null)
                    return null;
                runtimeParameters.Add(parameter);
            }
            return new AcceptRange(type, subtype, runtimeParameters);
        }
        /// <summary>
        /// Example: 'q=0.8' matches 'q' and '=', so the saved position is dropped and PQvalue gives
        /// CpqParam('0.8', 0, 8), wrapped in an AcceptParam. When 'q' is matched but no '='
        /// follows, the position is restored and a generic parameter is read instead.
        /// </summary>
        private GenericParam PAcceptParam()
        {
            this.PushIndex();
            if (this.PString("q") && !this.PEqual())
            {
                this.PopIndex();
                return this.PGenericParam();
            }
            this.ThrowIndex();
            CpqParam qvalue = this.PQvalue();
            if (qvalue == null)
                return null;
            return new AcceptParam(qvalue);
        }
        #endregion
        /// <summary>
        /// An empty value gives an AcceptEncoding with no entries; otherwise one or more
        /// comma-separated encodings.
        /// </summary>
        internal Header PAcceptEncoding()
        {
            //Accept-Encoding  =  "Accept-Encoding" HCOLON
            //                     [ encoding *(COMMA encoding) ]
            //encoding         =  codings *(SEMI accept-param)
            //codings          =  content-coding / "*"
            //content-coding   =  token
            this.SkipSpaces();
            if (this.IsChar('\r') || this.IsChar('\n'))
                return new AcceptEncoding();
            Encoding enc = this.PEncoding();
            if (enc == null)
                return null;
            List<Encoding> encs = new List<Encoding>();
            encs.Add(enc);
            while (this.PComma())
            {
                enc = this.PEncoding();
                if (enc == null)
                    return null;
                encs.Add(enc);
            }
            return new AcceptEncoding(encs);
        }
        /// <summary>
        /// Reads '*' or a token, then generic parameters. Example: 'gzip;q=0.5' keeps q as
        /// GenericParam('q', '0.5'), because PGenericParam reads '0.5' with the host pattern.
        /// </summary>
        private Encoding PEncoding()
        {
            string codings = null;
            if (this.PChar('*'))
                codings = "*";
            else
                codings = this.PToken();
            if (codings == null)
                return null;
            List<GenericParam> encparams = new List<GenericParam>();
            while (this.PSemi())
            {
                GenericParam param = this.PGenericParam();
                if (param == null)
                    return null;
                encparams.Add(param);
            }
            return new Encoding(codings, encparams);
        }
        public AddrSpec PRequestUri(string separators)
        {
            if (this.PString("sip:"))
            {
                string result = this.PRegex("[^" + separators + "]+");
                return this.ParseAddrSpec("sip:" + result);
            }
            else if (this.PString("sips:"))
            {
                string result = this.PRegex("[^" + separators + "]+");
                return this.ParseAddrSpec("sips:" + result);
            }
            return this.ParseAddrSpec(this.PUri());
        }
        /// <summary>
        /// Parses without passing an unescape flag, unlike PAddrSpec.
        /// </summary>
        private AddrSpec ParseAddrSpec(string str)
        {
            return AddrSpecParser.Parse(str);
        }
        /// <summary>
        /// Example: 'sip:bob@host SIP/2.0' reads 'bob@host' up to the space and parses
        /// 'sip:bob@host'. Other schemes use the generic URI pattern.
        /// </summary>
        public AddrSpec PRequestUri()
        {
            if (this.PString("sip:"))
            {
                string result = this.PRegex(PRequestUriRegex);
                return this.ParseAddrSpec("sip:" + result);
            }
            else if (this.PString("sips:"))
            {
                string result = this.PRegex(PRequestUriRegex);
                return this.ParseAddrSpec("sips:" + result);
            }
            return this.ParseAddrSpec(this.PUri());
        }
        #endregion
        /// <summary>
        /// Reads a URI with the shared pattern; the result is null when the pattern does not match
        /// at the current position.
        /// </summary>
        private string PUri()
        {
            return this.PRegex(PUriRegex);
        }
        #region Static regexps
        /// <summary>
        /// Static readonly fields are initialised before the type is first used, so these compiled
        /// patterns are shared by all instances even though they are declared below the methods
        /// using them. The header-name pattern takes letters, digits and the listed punctuation, at
        /// least one character.
        /// </summary>
        private static readonly Regex PHeaderRegex = new Regex(@"^[A-Za-z0-9\-\.!%\*_\+`\'~\@\""\<\>]+", RegexOptions.Compiled);
        /// <summary>
        /// Exactly three digits for a warning code.
        /// </summary>
        private static readonly Regex PWarningValueRegex = new Regex(@"^\d{3}", RegexOptions.Compiled);
        /// <summary>
        /// Host characters plus ':' for the inside of a bracketed IPv6 literal; it may match zero
        /// characters.
        /// </summary>
        private static readonly Regex PHostRegex1 = new Regex(@"^[A-Za-z0-9\-\.!%\*_\+`\'~\@\""\<\>\:]*", RegexOptions.Compiled);
        /// <summary>
        /// Host characters without ':', so a port separator ends the host.
        /// </summary>
        private static readonly Regex PHostRegex2 = new Regex(@"^[A-Za-z0-9\-\.!%\*_\+`\'~\@\""\<\>]*", RegexOptions.Compiled);
        /// <summary>
        /// One to three digits for a Via ttl.
        /// </summary>
        private static readonly Regex PViaParamsRegex = new Regex(@"^[0-9]{1,3}", RegexOptions.Compiled);
        /// <summary>
        /// Comment text: one or more characters other than parentheses.
        /// </summary>
        private static readonly Regex PCommentRegex = new Regex(@"^[^\)\(]+", RegexOptions.Compiled);
        /// <summary>
        /// Up to three digits after '0.' in a qvalue.
        /// </summary>
        private static readonly Regex PQvalueRegex1 = new Regex(@"^[0-9]{0,3}", RegexOptions.Compiled);
        /// <summary>
        /// Up to three zeros after '1.' in a qvalue.
        /// </summary>
        private static readonly Regex PQvalueRegex2 = new Regex(@"^0{0,3}", RegexOptions.Compiled);
        /// <summary>
        /// Quoted display-name text: anything up to the next double quote.
        /// </summary>
        private static readonly Regex PDisplayNameRegex = new Regex(@"^[^\""]+", RegexOptions.Compiled);
        /// <summary>
        /// One or more hex digits for a Digest nc value in credentials.
        /// </summary>
        private static readonly Regex PDigRespRegex = new Regex(@"^[0-9A-Fa-f]+", RegexOptions.Compiled);
        /// <summary>
        /// Quoted-string body: one or more characters other than a double quote.
        /// </summary>
        private static readonly Regex PQuotedStringRegex = new Regex(@"^[^\""]+", RegexOptions.Compiled);
        /// <summary>
        /// Exactly eight hex digits for nc in Authentication-Info.
        /// </summary>
        private static readonly Regex PAinfoRegex = new Regex(@"^[\dA-Fa-f]{8}", RegexOptions.Compiled);
        /// <summary>
        /// Alert-Info URI: anything up to '&gt;', possibly empty.
        /// </summary>
        private static readonly Regex PAlertParamRegex = new Regex(@"^[^>]*", RegexOptions.Compiled);
        #region Only called from PAccept
        // Accept-Language parser can also be the part of PAccept
        private static readonly Regex PLanguageRegex = new Regex(@"^[^\,\r\n\;]+", RegexOptions.Compiled);
        /// <summary>
        /// Accept media type: stops at ';', ',', a line end or '/'.
        /// </summary>
        private static readonly Regex PAcceptRangeRegex1 = new Regex(@"^[^\;\,\r\n/]+", RegexOptions.Compiled);
        /// <summary>
        /// Accept subtype: also stops at white space, so the gap before the next item is not
        /// included.
        /// </summary>
        private static readonly Regex PAcceptRangeRegex2 = new Regex(@"^[^\;\,\r\n/\s]+", RegexOptions.Compiled);
        //Encodings has no static regex
        #endregion
        #endregion
        public SIPMessage Parse(string message, out string remaining)
        {
            // Remaining is read right after parsing, so it reflects the position that Parse left
            // behind.
            SIPMessage res = this.Parse(message);
            remaining = this.RemainingData;
            return res;
        }
        public IEnumerable<SIPMessage> ParseMany(string messages, out string remaining)
        {
            // Remaining is read right after ParseMany returns, so it holds whatever text its
            // messages did not consume.
            IEnumerable<SIPMessage> res = base.ParseMany(messages);
            remaining = this.RemainingData;
            return res;
        }
        /// <summary>
        /// A null extension from the factory returns null and registers nothing. Otherwise the
        /// usual rules apply: an RFC number that is already known is ignored, and a missing
        /// dependency throws.
        /// </summary>
        public SIPParserExtension RegisterParserExtension(AbstractExtensionFactory factory)
        {
            SIPParserExtension sipParserExtension = factory.CreateSIPParserExtension(this);
            if (sipParserExtension == null)
                return null;
            this.RegisterParserExtension(sipParserExtension);
            return sipParserExtension;
        }
        /// <summary>
        /// Text from Idx to the end of Data. Example: Data of 100 characters and Idx 60 give start
        /// 60 and length 40. With Idx at 100, the start clamps to 99 with length 0, so the result
        /// is empty.
        /// </summary>
        public string RemainingData
        {
            get
            {
                int start = MathHelper.Clamp(this.Idx, 0, this.Data.Length - 1);
                int length = this.Data.Length - this.Idx;
                length = MathHelper.Clamp(length, 0, this.Data.Length);
                return this.Data.Substring(start, length);
            }
        }
    }
}
