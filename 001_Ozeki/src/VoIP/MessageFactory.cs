using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using Ozeki.Common;
using Ozeki.Network;
using Ozeki.Media;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Factory class for creating messages
    /// </summary>
    public class MessageFactory
    {
        private SIPHeaderBuilder _headerBuilder;
        private SIPReasonPhrases _reasonPhrases;
        private int _maxForwardsValue;
        private readonly List<string> _clientAllowedMethods;
        private readonly List<string> _serverAllowedMethods;
        private IIDFactory _idFactory;
        private readonly List<string> _supportedOptionTags;
        private readonly List<AcceptRange> _acceptRanges;
        private string _acceptEncoding;
        /// <summary>
        /// Gets a list of the allowed SIP methods for client transactions.
        /// Request messages sent with these methods are processed by the client transaction, ...
        /// </summary>
        public IEnumerable<string> ClientAllowedMethods
        {
            get { return _clientAllowedMethods; }
        }
        /// <summary>
        /// Gets a list of the allowed SIP methods for server transactions.
        /// Request messages sent with these methods are processed by the server transaction, ...
        /// </summary>
        public IEnumerable<string> ServerAllowedMethods
        {
            get { return _serverAllowedMethods; }
        }
        /// <summary>
        /// Gets the name of the User Agent
        /// </summary>
        public string UserAgentName { get; private set; }
        /// <summary>
        /// Constructor sets the default allowed methods.
        /// </summary>
        /// <param name="container">Interface that allows you to obtain the IIDFactory interface for the generating of SIP messages.</param>
        /// <param name="userAgentName">The default User Agent Name.</param>
        public MessageFactory(DependencyContainer container, string userAgentName = null)
        {
            _headerBuilder = new SIPHeaderBuilder();
            _reasonPhrases = new SIPReasonPhrases();
            _idFactory = container.Resolve<IIDFactory>();
            // Client and server lists start from the same five methods; only the server list also
            // allows REGISTER, so an Allow header built from SetServerAllow advertises one method
            // more than one built from SetAllow.
            string[] defaultAllowedMethods = { "INVITE", "ACK", "CANCEL", "OPTIONS", "BYE" };
            _clientAllowedMethods = new List<string>();
            _clientAllowedMethods.AddRange(defaultAllowedMethods);
            _serverAllowedMethods = new List<string>();
            _serverAllowedMethods.AddRange(defaultAllowedMethods);
            _serverAllowedMethods.Add("REGISTER");
            _supportedOptionTags = new List<string>();
            // 100rel is always advertised in Supported; extensions can only add further option
            // tags, never remove this one.
            _supportedOptionTags.Add("100rel");
            _acceptRanges = new List<AcceptRange>();
            var genericParams = new List<GenericParam>();
            // Accept starts with application/sdp and no parameters; extensions append further
            // ranges after it.
            _acceptRanges.Add(new AcceptRange("application", "sdp", genericParams));
            // An empty Accept-Encoding value is what SetAcceptEncoding emits unless the field is
            // changed.
            _acceptEncoding = "";
            UserAgentName = userAgentName;
            // Every request built by GenerateRequest carries Max-Forwards 70.
            // ClientTransactionCreateACKRequest writes 70 as a literal, so changing this field
            // does not change ACKs built there.
            _maxForwardsValue = 70;
        }
        /// <summary>
        /// Extends the capabilities of the SIP stack by registering the extension methods stored in the extension factory.
        /// </summary>
        /// <param name="factory">The abstract parser extension which contains the extension methods.</param>
        public SIPStackExtensionTags RegisterExtension(AbstractExtensionFactory factory)
        {
            // A factory that yields no extension tags leaves every list untouched and the caller
            // receives null.
            var extension = factory.CreateExtensionTags();
            if (extension == null)
            {
                return null;
            }
            // Each list is merged without duplicates, so registering the same extension twice is
            // harmless. A null list in the tags simply skips that merge.
            var requiredMethods = extension.AllowedMethods;
            if (requiredMethods != null)
            {
                foreach (var requiredMethod in requiredMethods)
                {
                    if (!_clientAllowedMethods.Contains(requiredMethod))
                    {
                        _clientAllowedMethods.Add(requiredMethod);
                    }
                    if (!_serverAllowedMethods.Contains(requiredMethod))
                    {
                        _serverAllowedMethods.Add(requiredMethod);
                    }
                }
            }
            var requiredOptionTags = extension.SupportedOptionTags;
            if (requiredOptionTags != null)
            {
                foreach (var requiredOptionTag in requiredOptionTags)
                {
                    if (!_supportedOptionTags.Contains(requiredOptionTag))
                    {
                        _supportedOptionTags.Add(requiredOptionTag);
                    }
                }
            }
            var requiredInviteAccept = extension.AcceptRange;
            if (requiredInviteAccept != null)
            {
                foreach (var accept in requiredInviteAccept)
                {
                    // Duplicate detection relies on AcceptRange equality; if AcceptRange does not
                    // override Equals, an equal but separate instance is appended again.
                    if (!_acceptRanges.Contains(accept))
                    {
                        _acceptRanges.Add(accept);
                    }
                }
            }
            return extension;
        }
        /// <summary>
        /// Generates a Request instance.
        /// </summary>
        /// <param name="method">Lets you to specify the method that identifies the SIP request you want to send. For more information about the SIP request methods see RFC 3261 "8.1.1.1 Request-URI".</param>
        /// <param name="callId">It is a string which belongs to Call In-Dialog message header field. This string will be the value of the SIP message's Call-ID header field. The Call-ID header should be uniqe accross the SIP dialog. From the specification (RFC 3261): "...Thus, when a UAC starts a call with someone (Alice) using SIP, it might generate a random call identifier, for example, f81d4fae-7dec-11d0-a765-00a0c91e6bf6@pc33.atlanta.com...". Most of the time, the host part of the Call-ID is generated randomly. This should not apply to REGISTER requests which should have a higher chance to be accepted.</param>
        /// <param name="branch">Branch parameter of the SIP request's Via header. For more information look at RFC 3261 "16.11 Stateless Proxy" and "20.42 Via". For simplicity you can use the GenerateBranch method of the MessageFactory class for generating this parameter value.</param>
        /// <param name="cseq">CSeq value of the message. CSeq header field is an In-Dialog header field which contains the sequence number and method of the message. This numeric part of the CSeq header should start from 1 and increased by 1 in every new message sent within the same dialog. The method part is the method of the message (INVITE, BYE, etc). By the way, the Message Factory will handles the CSeq header properly, if you create a Forked Request (for ambiguous Proxies forwarding the request), then the CSeq method will be CANCEL in the forked version of the request, as most proxies expecting to receive INVITE first, and then subsequent CANCEL requests in their forked version.</param>
        /// <param name="from">SIPAddress instance of the message's From address. <see cref="SIPAddress"/></param>
        /// <param name="fromTag">String value representing the tag parameter of the message's From header. It is a random string ensured to be legally the tag part of the From header. This tag value should be preserved in transactions and dialogs.</param>
        /// <param name="to">SIPAddress instance representing the url where the request is being sent to. It is a simple SIP address: "sip:user@domain".</param>
        /// <param name="contact">SIPAddress instance representing a self-address of the sender, where to reach the sender specifically in case of an INVITE message. It is important for Invite, to know a valid contact of the other end. For more information look at RFC 3261 "8.2.1 Method Inspection" and "22.2 Initiating a Session".</param>
        /// <param name="transportInfo">TransportInfo instance for the source of the message.</param>
        /// <param name="toTag">String value representing the in-dialog message's To header tag parameter. This is an optional parameter, for INVITE requests this value should be created by the receiver (Startline RFC 3261 "12.1.1 UAS behavior") or if you want to CANCEL an INVITE request, you can use CreateCancelRequest instead of using this method after the receiver provides the tag value for dialog creation in its initial preliminary response (RFC 3261 "9.1 Client Behavior"). For other In-dialog requests this value should be received in a response from the other end within the same dialog (2xx class response received with tag parameter within To header) or it is already created in a previous request (from tag parameter of request in server transaction sent by the other end).</param>
        /// <returns>Request instance.</returns>
        public Request GenerateRequest(Method method, string callId, string branch, int cseq, SIPAddress from, string fromTag, SIPAddress to, SIPAddress contact, TransportInfo transportInfo, string toTag = null)
        {
            // The Request-URI is rebuilt as a plain sip: URI from the To user and host, so any
            // sips scheme or URI parameters on the target are not carried into the request line.
            AddrSpec requestURI = new AddrSpec(AddrSpecType.Sip, to.UserName, to.Address);
            var localEndPoint = transportInfo.LocalEndPoint;
            // The Via sent-by uses the local endpoint of the transport, and CreateClientVia adds
            // an empty rport so the server can report the source port back.
            Via via = CreateClientVia(transportInfo.Protocol, branch, localEndPoint.Address.ToString(), localEndPoint.Port);
            return GenerateRequest(method, requestURI, via, callId, cseq, from, fromTag, to, contact, transportInfo, toTag);
        }

        /// <summary>
        /// Same as the overload above, but the caller supplies the Request-URI, which lets REGISTER
        /// and in-dialog requests target something other than the To address.
        /// </summary>
        public Request GenerateRequest(Method method, AddrSpec requestURI, string callId, string branch, int cseq, SIPAddress from, string fromTag, SIPAddress to, SIPAddress contact, TransportInfo transportInfo, string toTag = null)
        {
            var localEndPoint = transportInfo.LocalEndPoint;
            Via via = CreateClientVia(transportInfo.Protocol, branch, localEndPoint.Address.ToString(), localEndPoint.Port);
            return GenerateRequest(method, requestURI, via, callId, cseq, from, fromTag, to, contact, transportInfo, toTag);
        }

        /// <summary>
        /// Headers are added in Via, Max-Forwards, Contact, To, From, Call-ID, CSeq, User-Agent,
        /// Content-Length order; SetContact reads a Route header, but none exists yet at this
        /// point, so the sips decision for Contact depends only on the Request-URI here.
        /// </summary>
        private Request GenerateRequest(Method method, AddrSpec requestURI, Via via, string callId, int cseq, SIPAddress from, string fromTag, SIPAddress to, SIPAddress contact, TransportInfo transportInfo, string toTag = null)
        {
            RequestLine rl = new RequestLine(method, requestURI);
            Request msg = new Request(rl);
            
            #region Via header
            msg.AddHeader(via);
            #endregion
            #region Max Forwards
            SetMaxForwards(msg);
            #endregion
            #region Contact header
            if (contact != null)
            {
                SetContact(msg, contact, transportInfo.Protocol);
            }
            #endregion
            #region To header
            SetTo(msg, to, toTag);
            #endregion
            #region From header
            SetFrom(msg, from, fromTag);
            #endregion
            #region Call-Id header
            SetCallID(msg, callId);
            #endregion
            #region CSeq header
            // SetCSeq takes the method from the request line, so the CSeq method always matches
            // the request method.
            SetCSeq(msg, cseq);
            #endregion
            #region User-Agent header
            // User-Agent is omitted when no name is configured. GenerateResponse has no such
            // check.
            if (UserAgentName != null)
                msg.AddHeader(new UserAgentHeader(UserAgentName));
            #endregion
            #region Content-Length header
            SetContentLength(msg);
            #endregion
            msg.TransportInfo = transportInfo;
            return msg;
        }

        /// <summary>
        /// Generates an out-of-dialog REGISTER request.
        /// </summary>
        /// <param name="sipAddress">SIPAddress containing the drone SIP account registering toward the domain provided by the to parameter.</param>
        /// <param name="requestURI">The domain is the host part of the request URI, it cannot be null.</param>
        /// <param name="callID">Provide a unique Call-ID in the scope of registration. For the sake of simplicity you can use the GetCallId method of the MessageFactory class. Still you have to keep track of unique Call-IDs for all your clients you registered.</param>
        /// <param name="branch">Request's Via branch parameter</param>
        /// <param name="expires">With REGISTER requests you need an expire parameter, which tells that for how long the client requests to be registered in the domain to which it is registering to. With zero value you can UNREGISTER.</param>
        /// <param name="cSeq">CSeq value, see more in CSeq header, this value is also used in CancelRequest Class to create a valid AckRequest.</param>
        /// <param name="fromTag">String containing the tag context of the request.</param>
        /// <param name="contact">SIPAddress reflecting a valid contact where the optimal packet exchange would occur.</param>
        /// <param name="transportInfo">Lets you to specify the transport layer you want to use, which will determine how the request message will be sent through the network. It is a class that wraps the option to use UDP, TCP, SCTP or TLS transport layers.</param>
        /// <param name="thirdPartyRegistration">Third-party registration flag; it does not change the generated request.</param>
        public Request GenerateRegisterRequest(SIPAddress sipAddress, string requestURI, string callID, string branch, int expires, int cSeq, string fromTag, SIPAddress contact, TransportInfo transportInfo, bool thirdPartyRegistration = false)
        {
            // The domain is prefixed with sip:, so the argument must be a bare host, optionally
            // with user part, not a full URI.
            var requestURIAs = AddrSpecParser.Parse("sip:" + requestURI, false, true);
            // For REGISTER the To and From are the same address of record, so only the tags differ
            // between them.
            SIPAddress to = sipAddress;
            SIPAddress from = sipAddress;

            Request req = GenerateRequest(Method.CreateMethod(MethodType.Register), requestURIAs, callID, branch, cSeq, from, fromTag, to, contact, transportInfo);
            // Expires 0 asks the registrar to remove the binding.
            req.AddHeader(new ExpiresHeader(expires));
            SetSupported(req);
            SetAllow(req);

            return req;
        }

        /// <summary>
        /// Generates CANCEL request from a public Request instance.
        /// </summary>
        /// <param name="req">Request instance based on which the cancel request is generated.</param>
        /// <returns>It returns with a valid CancelRequest instance which can be used to cancel a previously sent request.</returns>
        public Request GenerateCancelRequest(Request req)
        {
            // CANCEL must match the request it cancels in Request-URI, Call-ID, From, To and CSeq
            // number, so all of them are copied. The CSeq method still becomes CANCEL via SetCSeq.
            AddrSpec requestURI = req.RequestLine.Uri;
            string callId = req.CallID.Value;
            SIPAddress to = req.To.ToSIPAddress();
            string toTag = (req.To.TagParam != null) ? req.To.TagParam.Value : null;
            int cseq = req.CSeq.Value;
            SIPAddress from = req.From.ToSIPAddress();
            // The original request must have a From tag; a missing one throws here.
            string fromTag = req.From.TagParam.Tag;
            // The top Via is reused as is, branch included, so the CANCEL falls into the same
            // transaction as the request being cancelled.
            Via via = req.GetFirstVia();
            // No Contact is passed, so a CANCEL never carries one.
            Request rec = GenerateRequest(Method.CreateMethod(MethodType.Cancel), requestURI, via, callId, cseq, from, fromTag, to, null, req.TransportInfo, toTag);
            // Route is copied only after the request is built, so it has no effect on the Contact
            // scheme choice.
            if (req.GetHeader(HeaderType.Route) is Route)
            {
                Util.CopyHeader<Route>(rec, HeaderType.Route, req);
            }
            return rec;
        }

        /// <summary>
        /// Generates a SIP OPTIONS request. This method creates a request for capability. It's an out-of-dialog request. For more information look at RFC 3261 "11 Querying for Capabilities".
        /// </summary>
        /// <param name="address">SIPAddress that you want to send the OPTIONS request to.</param>
        /// <param name="cSeq">CSeq value, see more in CSeq header, this value is also used in CancelRequest Class to create a valid AckRequest.</param>
        /// <param name="transportInfo">Lets you to specify the transport layer you want to use, which will determine how the request message will be sent through the network. It is a class that wraps the option to use UDP, TCP, SCTP or TLS transport layers.</param>
        /// <returns>Returns with a request of method OPTIONS.</returns>
        public Request GenerateOptionsRequest(SIPAddress address, int cSeq, TransportInfo transportInfo)
        {
            // An out-of-dialog OPTIONS always gets a fresh Call-ID, branch and From tag; the same
            // address is used for both To and From.
            string callId = _idFactory.CreateCallID();
            Request req = GenerateRequest(Method.CreateMethod(MethodType.Options), callId, _idFactory.CreateBranch(), cSeq, address, _idFactory.CreateFromTag(), address, null, transportInfo);
            SetAllow(req);
            SetAccept(req);
            return req;
        }
        /// <summary>
        /// Generates a mid-dialog options request. 
        /// </summary>
        /// <param name="dialog">Specifies the in dialog to which a new request will be generated. Note: This dialog will keep track of the request.</param>
        /// <param name="transportInfo">Lets you to specify the transport layer you want to use, which will determine how the request message will be sent through the network. It is a class that wraps the option to use UDP, TCP, SCTP or TLS transport layers.</param>
        /// <returns>Returns with a request of method OPTIONS.</returns>
        public Request GenerateMidDialogOptionsRequest(ISIPDialog dialog, TransportInfo transportInfo)
        {
            // This goes through the private overload that rejects ACK and CANCEL and uses the
            // supplied contact. Null is passed, so this request has no Contact header.
            Request req = GenerateMidDialogRequest(dialog, Method.CreateMethod(MethodType.Options), null, transportInfo);
            SetAccept(req);
            return req;
        }         
        /// <summary>
        ///  Generates an SIP response message.
        /// </summary>
        /// <param name="req">The SIP Request to which the an earlier request has been received from.</param>
        /// <param name="code">The code parameter identifies the result of the corresponding request. For more information about the SIP status code see RFC 3261 "21 Response Codes".</param>
        /// <param name="contact">The address which can be used as a route header to reach directly the UAS that sends the response.</param>
        /// <returns>It returns with a Response instance.</returns>
        public Response GenerateResponse(Request req, int code, DialogID dialogID, SIPAddress contact = null)
        {

            string reasonPhrase = GetResponseReasonPhrase(code);
            return GenerateResponse(req, code, reasonPhrase, dialogID, contact);
        }
        /// <summary>
        ///  Generates an SIP response message.
        /// </summary>
        /// <param name="req">The SIP Request to which the an earlier request has been received from.</param>
        /// <param name="code">The code parameter identifies the result of the corresponding request. For more information about the SIP status code see RFC 3261 "21 Response Codes".</param>
        /// <param name="reasonPhrase">Textual information about the response</param>
        /// <param name="dialogID">SIPDialogID</param>
        /// <param name="contact">The address which can be used as a route header to reach directly the UAS that sends the response.</param>
        /// <returns>It returns with a Response instance.</returns>
        public Response GenerateResponse(Request req, int code, string reasonPhrase, DialogID dialogID, SIPAddress contact = null)
        {
            // Without a dialog ID a new To tag is generated; with one, the dialog's local tag is
            // reused so the response stays inside that dialog.
            if (dialogID == null)
            {
                return GenerateResponse(req, code, reasonPhrase, true, null, contact);
            }
            else
            {
                return GenerateResponse(req, code, reasonPhrase, false, dialogID.LocalTag, contact);
            }
        }
        /// <summary>
        /// Generates an SIP response message.
        /// </summary>
        /// <param name="req">The SIP Request to which the an earlier request has been received from.</param>
        /// <param name="code">The code parameter identifies the result of the corresponding request. For more information about the SIP status code see RFC 3261 "21 Response Codes".</param>
        /// <param name="newToTag">True means that this response is going to make a new dialog, so a new random tag field will be added to the To header. False value is means that this is an in-dialog response, the To tag field needs to be attached explicitly.</param>
        /// <param name="toTag">The tag of the To header if this is an in-dialog response, otherwise it is supposed to be null.</param>
        /// <param name="contact">The address which can be used as a route header to reach directly the UAS that sends the response.</param>
        /// <returns>It returns with a Response instance.</returns>
        public Response GenerateResponse(Request req, int code, bool newToTag = true, string toTag = null, SIPAddress contact = null)
        {
           
            string reasonPhrase = GetResponseReasonPhrase(code);
            return GenerateResponse(req, code, reasonPhrase, newToTag, toTag, contact);
        }
        /// <summary>
        /// Generates an SIP response message
        /// </summary>
        /// <param name="req">The SIP Request to which the an earlier request has been received from.</param>
        /// <param name="code">The code parameter identifies the result of the corresponding request. For more information about the SIP status code see RFC 3261 "21 Response Codes".</param>
        /// <param name="reasonPhrase">Textual information about the response</param>
        /// <param name="newToTag">True means that this response is going to make a new dialog, so a new random tag field will be added to the To header. False value is means that this is an in-dialog response, the To tag field needs to be attached explicitly</param>
        /// <param name="toTag">The tag of the To parameter</param>
        /// <param name="contact">The address which can be used to reach directly the UAS that sends the response.</param>
        /// <returns>Returns with a response of the reuqest.</returns>
        public Response GenerateResponse(Request req, int code, string reasonPhrase, bool newToTag = true, string toTag = null, SIPAddress contact = null)
        {
            // An empty or null phrase falls back to the table; a code missing from the table gives
            // "Unknown".
            if (string.IsNullOrEmpty(reasonPhrase))
            {
                reasonPhrase = GetResponseReasonPhrase(code);
            }
            StatusLine sl = new StatusLine(code, reasonPhrase);
            Response resp = new Response(sl);

            // Only 1xx responses echo the Timestamp header.
            if(code < 200)
            {
                SetupProvisionalResponse(req, resp);
            }

            // All Via headers are copied in order. SetFirstViaParams always edits the first Via of
            // the response, so repeating it on every loop pass writes the same values again.
            foreach(Header via in req.GetViaHeaders())
            {
                resp.AddHeader(((Via)via).SIPClone());
                SetFirstViaParams(resp, req.TransportInfo);
            }
            // The argument order is the destination first, then the source, as in the other
            // CopyHeader calls.
            Util.CopyHeader<From>(resp, HeaderType.From, req);
            Util.CopyHeader<CallID>(resp, HeaderType.CallID, req);
            Util.CopyHeader<CSeq>(resp, HeaderType.CSeq, req);


            // A To that already has a tag belongs to an existing dialog and is echoed unchanged,
            // so the toTag and newToTag arguments are ignored in that case.
            To to = req.GetHeader(HeaderType.To) as To;
            if (to.TagParam != null)
            {
                resp.AddHeader(to.SIPClone());
            }
            else
            {
                To newTo;
                // An explicit toTag wins over generating one; newToTag false with a null toTag
                // yields a To with no tag.
                if (newToTag || toTag != null)
                {
                    string localTag = toTag ?? _idFactory.CreateToTag();

                    if (to.NameAddress != null)
                    {
                        newTo = new To(to.NameAddress, localTag);
                    }
                    else
                    {
                        newTo = new To(to.AddrSpec, localTag);
                    }
                }
                else
                {
                    if (to.NameAddress != null)
                    {
                        newTo = new To(to.NameAddress);
                    }
                    else
                    {
                        newTo = new To(to.AddrSpec);
                    }
                }
                resp.AddHeader(newTo);
            }
            if (contact != null)
            {
                resp.AddHeader(contact.ToContactHeader());
            }
            // UserAgentName may be null here, unlike in requests, where a null name drops the
            // header.
            resp.AddHeader(new UserAgentHeader(UserAgentName));
            SetContentLength(resp);
            resp.TransportInfo = req.TransportInfo;
            return resp;
        }

        /// <summary>
        /// Copies timestamp headers to provisional responses.
        /// </summary>
        /// <param name="request">Received request.</param>
        /// <param name="resp">Response to send.</param>
        /// <returns>Modified response.</returns>
        private Response SetupProvisionalResponse(Request request, Response resp)
        {
            // An existing Timestamp on the response is not overwritten.
            if (request.ContainsHeader(HeaderType.Timestamp))
            {
                var timestamp = request.GetHeader(HeaderType.Timestamp) as Timestamp;
                if (timestamp != null && !resp.ContainsHeader(HeaderType.Timestamp))
                {
                    resp.AddHeader(new Timestamp(timestamp));
                }
            }
            return resp;
        }
        /// <summary>
        /// Generates a new SIP message within a dialog
        /// </summary>
        /// <param name="dialog">The dialog which is to determine the in-dialog message's dialog context.</param>
        /// <param name="method">Method instance to determine the method of the request being created.</param>
        /// <param name="transportInfo">Source address of the message. The transport protocol and the local IP endpoint determines the values in the via parameter of SIP message.</param>
        /// <returns>Returns with an assembled response message.</returns>
        public Request GenerateMidDialogRequest(ISIPDialog dialog, Method method, TransportInfo transportInfo)
        {
            
            // Each call advances the dialog's local CSeq, so a built but unsent request still uses
            // up a sequence number.
            int cseq = dialog.IncrementLocalSequenceNumber();
            return GenerateMidDialogRequest(dialog, method, cseq, dialog.ContactAddress, transportInfo);
        }
        /// <summary>
        /// Generates a new SIP message within a dialog
        /// </summary>
        /// <param name="dialog">The dialog which is to determine the in-dialog message's dialog context.</param>
        /// <param name="method">Method instance to determine the method of the request being created.</param>
        /// <param name="contact">Override contact header.</param>
        /// <returns>Returns with an assembled response message.</returns>
        private Request GenerateMidDialogRequest(ISIPDialog dialog, Method method, SIPAddress contact, TransportInfo transportInfo)
        {

            // ACK and CANCEL must reuse the CSeq number of the INVITE they belong to instead of
            // taking a new one, so they must go through the overload that takes a cseq.
            if (method.Type == MethodType.Ack || method.Type == MethodType.Cancel)
                throw new Exception("For ACK and CANCEL requests use the other method with CSeq parameter.");

            int cseq = dialog.IncrementLocalSequenceNumber();
            return GenerateMidDialogRequest(dialog, method, cseq, contact, transportInfo);
        }

        /// <summary>
        /// Generates a new SIP message within a dialog
        /// </summary>
        /// <param name="dialog">The dialog which is to determine the in-dialog message's dialog context.</param>
        /// <param name="method">Method instance to determine the method of the request being created.</param>
        /// <param name="cseq">CSeq value of the message.</param>
        /// <param name="contact">Override contact header.</param>
        /// <param name="transportInfo">Source address of the message. The transport protocol and the local IP endpoint determines the values in the via parameter of SIP message.</param>
        /// <returns>Returns with an assembled response message.</returns>
        public Request GenerateMidDialogRequest(ISIPDialog dialog, Method method, int cseq, SIPAddress contact, TransportInfo transportInfo)
        {
            var requestUriRoute = GetDialogRequestUriAndRoute(dialog);
            string requestUri = requestUriRoute.Item1;
            Route route = requestUriRoute.Item2;

            SIPAddress to = dialog.RemoteURI;
            string toTag = dialog.DialogID.RemoteTag;
            SIPAddress from = dialog.LocalURI;
            string fromTag = dialog.DialogID.LocalTag;
            string callID = dialog.DialogID.CallID;
            // Each in-dialog request starts a new transaction and therefore gets a fresh branch.
            string branch = _idFactory.CreateBranch();
            
            Request m;
            // In a secure dialog the Contact is forced to sips, keeping user, host, display name
            // and parameters.
            if (contact != null && dialog.SecureFlag)
            {
                //New sips address overwrites the previous one!
                var param = contact.Parameters;
                contact = new SIPAddress(AddrSpecType.Sips, contact.DisplayName, contact.UserName, contact.Address);
                contact.Parameters = param; //preserve parameters even if address type is changed
            }

            AddrSpec requestURI = AddrSpecParser.Parse(requestUri, false, true);
            m = GenerateRequest(method, requestURI, callID, branch, cseq, from, fromTag, to, contact, transportInfo, toTag);
            // An empty route set yields an empty Route object, which is dropped rather than added
            // as an empty header.
            if (route != null && route.RouteParam.Count() > 0)
                m.AddHeader(route);            
            // Content-Length is recalculated after the Route header is added, replacing the header
            // that GenerateRequest already set.
            SetContentLength(m);

            // If the remote Contact named a transport and the Request-URI lost it, the transport
            // parameter is added back so the request goes over the same transport.
            if (dialog.RemoteContactInfo != null && dialog.RemoteContactInfo.ContainedTransportParam && !m.RequestLine.Uri.ContainsUriParameter("transport"))
            {
                Transport t = Transport.CreateTransport(dialog.RemoteContactInfo.TransportType);
                UriParameter param = new UriParameter("transport", t.Token);
                m.RequestLine.Uri.AddUriParameter(param);
            }
            return m;
        }


        /// <summary>
        /// Returns the Request-URI and Route set for an in-dialog request. Example: for the route
        /// set [A;lr, B] the remote target becomes the Request-URI and Route stays A, B. For the
        /// strict router set [A, B] the Request-URI becomes A and Route becomes B, then the target.
        /// </summary>
        internal OzTuple<string, Route> GetDialogRequestUriAndRoute(ISIPDialog dialog)
        {
            List<RecRoute> recRouteList = dialog.RouteSet;
            var nextRequestURI = string.Empty;

            //get the remoteTarget without transport parameters, which is only suited for request-URI
            var remoteTargetAsRequestUri = dialog.RemoteTarget.AsRequestUri();

            LinkedList<RouteParam> routeList = new LinkedList<RouteParam>();
            foreach (var routeParam in recRouteList.Select(r => Util.AsRouteParam(r)))
            {
                routeList.AddLast(routeParam);
            }

            // With no route set, the request goes straight to the remote target.
            if (recRouteList.Count == 0)
                return new OzTuple<string, Route>(remoteTargetAsRequestUri, new Route(routeList));

            var topMostRouteHeader = recRouteList.First();
            // Only the top entry decides between loose and strict routing; an lr on later entries
            // does not matter.
            if (Util.GetNamedUriParam(topMostRouteHeader.NameAddress.AddrSpec.UriParameters, "lr") != null)
                return new OzTuple<string, Route>(remoteTargetAsRequestUri, new Route(routeList));

            //Strict router
            nextRequestURI = topMostRouteHeader.NameAddress.AddrSpec.SIPStringPart();
            routeList.RemoveFirst();

            // A strict router expects the real target as the last Route entry, since the
            // Request-URI now holds the router.
            var finalRouteParam = new RouteParam(new NameAddress(null, AddrSpecParser.Parse(remoteTargetAsRequestUri, false, true)));
            routeList.AddLast(finalRouteParam);
            return new OzTuple<string, Route>(nextRequestURI, new Route(routeList));
        }


        /// <summary>
        /// Creates a valid SIP message to do the 3-Way Handshake( => INVITE, 180 Ringing/183 Session Progress?, 200 OK, <= ACK) with the simplest way.
        /// </summary>
        /// <param name="dialog">The dialog in which the ACK will be sent.</param>
        /// <param name="invite">The INVITE request to which the ACK is a response to.</param>
        /// <param name="answer">The SDP message which contains the answer of the negotiation and primarily a description clarifying the media aspects of the<seealso cref="SDPMessage"/> the answering party wants to propose.</param>
        /// <returns>Returns with a fully assembled ACK request message.</returns>
        public Request CreateACKFor2xxResponse(ISIPDialog dialog, Request invite, SDPMessage answer)
        {
            // An ACK for a 2xx reuses the INVITE's CSeq number but is its own transaction, so it
            // gets a new branch from GenerateMidDialogRequest.
            Request m = GenerateMidDialogRequest(dialog, Method.CreateMethod(MethodType.Ack), invite.CSeq.Value, dialog.ContactAddress, invite.TransportInfo);
            // Credentials from the INVITE are copied so that authenticating proxies also accept
            // the ACK.
            if (invite.GetHeader<Authorization>() != null)
                Util.CopyHeader<Authorization>(m, invite);
            if (invite.GetHeader(HeaderType.ProxyAuthorization) != null)
                Util.CopyHeader<ProxyAuthorization>(m, invite);

            if (answer != null)
            {
                AttachSessionDescription(m, answer);
            }
            return m;
        }
        /// <summary>
        /// Sets the To header of the specified request instance.
        /// </summary>
        /// <param name="req">Request instance which contains the To header.</param>
        /// <param name="address">String value representing the To address of the specified request instance.</param>
        /// <param name="tag">String value representing the To address parameter of the specified request instance.</param>
        /// <returns>Request instance with the To address.</returns>
        private Request SetTo(Request req, SIPAddress address, string tag = null)
        {
            req.AddHeader(_headerBuilder.To(address, tag));
            return req;
        }         
        /// <summary>
        /// Sets the From header of the specified request instance.
        /// </summary>
        /// <param name="req">Request instance which contains the From header.</param>
        /// <param name="address">String value representing the From address of the specified request instance.</param>
        /// <param name="tag">String value representing the From address parameter of the specified request instance.</param>
        /// <returns>Request instance with the From address.</returns>
        private Request SetFrom(Request req, SIPAddress address, string tag)
        {
            req.AddHeader(_headerBuilder.From(address, tag));
            return req;
        }
        /// <summary>
        /// Method to set callID of request.
        /// </summary>
        /// <param name="req">Request instance which contains the CallID header.</param>
        /// <param name="callID">String representing a callID.</param>
        /// <returns> Request instance with newly set CallID.</returns>
        internal Request SetCallID(Request req, string callID)
        {
            req.AddHeader(_headerBuilder.CallID(callID));
            return req;
        }
        /// <summary>
        /// Main method to set the CSeq header of the specified request instance.
        /// </summary>
        /// <param name="req">Request instance which contains the CSeq header.</param>
        /// <param name="value">The initially initializing number of numbering requests starting from this value.</param>
        /// <returns>Request instance with the CSeq header.</returns>
        internal Request SetCSeq(Request req, int value)
        {
            // The method is cloned so the CSeq does not share the request line's Method instance.
            req.AddHeader(new CSeq(value, req.RequestLine.Method.SIPClone()));
            return req;
        }
        /// <summary>
        /// Method to set a new maxForwards value of request.
        /// </summary>
        /// <param name="req">Request instance which contains the MaxForwards header.</param>
        /// <returns>Request instance with newly set MaxForwards.</returns>
        private Request SetMaxForwards(Request req)
        {
            req.AddHeader(_headerBuilder.MaxForwards(_maxForwardsValue));
            return req;
        }         
        /// <summary>
        /// Method to create a Client Via.
        /// </summary>
        /// <param name="transportType">TransportType parameter.</param>
        /// <param name="branch">Branch parameter.</param>
        /// <param name="localAddress">Method parameter.</param>
        /// <param name="port">Port parameter.</param>
        /// <returns>A newly created Via instance with a specified parameter range.</returns>
        internal Via CreateClientVia(TransportType transportType, string branch, string localAddress, int? port)
        {
            Via v = _headerBuilder.Via(transportType, branch, localAddress, port);
            // An rport with no value asks the server to fill in the source port in its response.
            v.AddFirstViaParam(new ViaParams("rport", null));
            return v;
        }
        /// <summary>
        /// Sets the first via params of the specified response message (rport, received).
        /// </summary>
        /// <param name="resp">Response instance which contains the Via header.</param>
        /// <param name="transportInfo">TransportInfo instance.</param>
        /// <returns>Response instance with the Via address.</returns>
        private Response SetFirstViaParams(Response resp, TransportInfo transportInfo)
        {
            // A message not received from the network has no source to report, so the Via is left
            // as is.
            if (transportInfo.RemoteEndPoint == null)
            {
                return resp; //Transport layer doesn't receive message we cannot set the parameters.
            }
            var via = resp.GetFirstVia();
            var rportParam = via.FirstViaParam.GetExtensionParam("rport");
            // received is only added when the client asked for rport, and existing values are
            // never overwritten.
            if (rportParam == null)
            {
                return resp; //No rport parameter found
            }
            if (rportParam.Value == null)
            {
                rportParam.Value = transportInfo.RemoteEndPoint.Port.ToString();
            }
            var receivedValue = transportInfo.RemoteEndPoint.Address.ToString();
            var receivedParam = via.FirstViaParam.GetParam(ViaParamsType.Received);
            if (receivedParam != null)
            {
                if (receivedParam.Value == null)
                {
                    receivedParam.Value = receivedValue;
                }
            }
            else
            {
                via.AddFirstViaParam(new ViaParams(ViaParamsType.Received, receivedValue));
            }
            return resp;
        }
        /// <summary>
        /// Sets the Via header of the specified message instance.
        /// </summary>
        /// <param name="msg">SIP message instance to which the generated via header will be added to.</param>
        /// <param name="branch">String value of the branch.</param>
        /// <param name="localAddress">The IP address of the Via.</param>
        /// <param name="port">The Port of the Via.</param>
        /// <param name="transportType">Transport protocol. It is an enumeration of TCP, UDP, SCTP and TLS.</param>
        /// <param name="rport">In a received Via header, if rport provided, it must show the IP endpoint port from which the packet was received. If value parameter is null, then it is supposed to be a client request hence it can be used to help the server to explicitly set its response's port at the client's side.</param>
        /// <param name="received">In a received Via header, if received provided, it must show the IP address from which the packet was received. If value parameter is null, then it is supposed to be a client request and it is used as a flag put into the Via header which tells the server it is to set the via received parameter to the value the response reaches.</param>
        /// <returns>Request instance with the To address.</returns>
        internal SIPMessage SetVia(SIPMessage msg, string branch, string localAddress, int? port, TransportType transportType, int? rport, string received)
        {

            Via v = _headerBuilder.Via(transportType, branch, localAddress, port);
            string rportValue = null;

            // A null rport emits a valueless rport flag.
            if (rport != null)
            {
                rportValue = rport.ToString();
            }
            //rport
            v.AddFirstViaParam(new ViaParams("rport", rportValue));

            //received
            if (string.IsNullOrEmpty(received))
            {
                // This runs only when received is null or empty, so a supplied received value is
                // never written.
                v.AddFirstViaParam(new ViaParams("received", received));
            }
            msg.AddHeader(v);
            return msg;
        }
        /// <summary>
        /// Sets the allowed methods of the requests or > responses.
        /// </summary>
        /// <param name="msg">SIP message instance there is an allow header has to be set.</param>
        /// <returns>SIP Message instance with the new Allow header.</returns>
        public SIPMessage SetAllow(SIPMessage msg)
        {
            // SetAllow uses the client list, which lacks REGISTER; use SetServerAllow to advertise
            // REGISTER.
            msg.AddHeader(new Allow(_clientAllowedMethods));
            return msg;
        }
        public SIPMessage SetServerAllow(SIPMessage msg)
        {
            msg.AddHeader(new Allow(_serverAllowedMethods));
            return msg;
        }
        /// <summary>
        /// Sets the option tags that the sender supports.
        /// </summary>
        /// <param name="msg">SIP message instance supplied with the new Supported header.</param>
        /// <returns>SIP Message instance with the new Supported header.</returns>
        public SIPMessage SetSupported(SIPMessage msg)
        {
            msg.AddHeader(new Supported(_supportedOptionTags));
            return msg;
        } 
        /// <summary>
        /// Sets the Accept field which constrains the message body it is receives in responses.
        /// </summary>
        /// <param name="msg">SIP message instance.</param>
        /// <returns>SIP Message instance with the new Accept header.</returns>
        public SIPMessage SetAccept(SIPMessage msg) 
        {
            msg.AddHeader(new Accept(_acceptRanges));
            return msg;
        }
        /// <summary>
        /// Sets the accept language of the message.
        /// </summary>
        /// <param name="msg">SIP message instance.</param>
        /// <returns>SIP Message instance with the new Accept-Language header.</returns>
        public SIPMessage SetAcceptLanguage(SIPMessage msg)
        {
            msg.AddHeader(new AcceptLanguage("en"));
            return msg;
        }
        /// <summary>
        /// Sets the accept encoding of the message.
        /// </summary>
        /// <param name="msg">SIP message instance.</param>
        /// <returns>SIP Message instance with the new Accept-Encoding header.</returns>
        public SIPMessage SetAcceptEncoding(SIPMessage msg)
        {
            msg.AddHeader(new AcceptEncoding(_acceptEncoding));
            return msg;
        }
        /// <summary>
        /// Attaches to the message instance the SDP description as a message body.
        /// </summary>
        /// <param name="msg">The SIP message we attach our description with.</param>
        /// <param name="sdp">The sdp we attach with our SIP message.</param>
        /// <returns>The message with the attached SDP payload.</returns>
        public SIPMessage AttachSessionDescription(SIPMessage msg, SDPMessage sdp)
        {
            // Content-Type is added without checking for an existing one, so attaching twice
            // leaves two headers.
            msg.AddHeader(new ContentType(new VoIPMediaType()));
            msg.SetSDP(sdp);
            msg.SetBody(sdp.PrintSDPData());
            // The body changed, so Content-Length is recalculated.
            SetContentLength(msg);
            return msg;
        }
        /// <summary>
        /// Generates a request from the specified request instance.
        /// </summary>
        /// <param name="req">The request which to copy.</param>
        /// <param name="branch">Request's Via branch parameter</param>
        /// <param name="cred">The credentials of the client transaction.</param>
        /// <param name="stale">A flag indicating that the provided nonce value in the previous request was stale.</param>
        /// <param name="proxy">A flag indicating that the destination is a proxy.</param>
        /// <param name="cseq">CSeq value, see more in CSeq header, this value is also used in CancelRequest Class to create a valid AckRequest.</param>
        /// <param name="toTag">String containing the tag value of the To header.</param>
        /// <returns>Returns with a newly created request instance.</returns>
        public Request CopyAuthRequest(Request req, string branch, Credentials cred, bool stale, bool proxy, int cseq, string toTag = null)
        {
            // Headers are copied in their original order so the resend looks like the original
            // apart from Via, CSeq, To tag and credentials.
            Request copy = new Request(req.RequestLine.SIPClone());
            // Only the first Via gets a new branch, since a resend is a new transaction. Any later
            // Vias are copied unchanged.
            bool viaPassed = true;
            foreach (Header h in req.Headers)
            {
                if (viaPassed && h is Via)
                {
                    viaPassed = false;
                    var via = (Via)h;
                    var transport = via.FirstViaParam.SendProtocol.Transport.Value;
                    var newVia = CreateClientVia(transport, branch, via.SentBy.Item1, via.SentBy.Item2);
                    copy.AddHeader(newVia);
                }
                else if (h is CSeq)
                {
                    // The CSeq number is replaced, normally raised by the caller, while the method
                    // is kept.
                    var method = req.CSeq.Method.SIPClone();
                    copy.AddHeader(new CSeq(cseq, method));
                }
                else if (h is To && toTag != null)
                {
                    To newTo = new To((To)h, toTag);
                    copy.AddHeader(newTo);
                }
                else if (stale && (h is ProxyAuthorization || h is Authorization))
                {
                }
                else
                {
                    copy.AddHeader(h);
                }
            }
            // proxy selects Proxy-Authorization, answering a 407; otherwise Authorization,
            // answering a 401.
            if (proxy)
            {
                copy.AddHeader(new ProxyAuthorization(cred));
            }
            else
            {
                copy.AddHeader(new Authorization(cred)); //UAS
            }
            // Headers other than the replaced ones are shared with the original rather than
            // cloned.
            copy.SetSDP(req.SDP);
            copy.SetBody(req.Body);
            copy.CloseConstruction();
            copy.TransportInfo = req.TransportInfo;
            return copy;
        }
        /// <summary>
        /// Generates an ACK request based on an already existing datastructure like request and response.
        /// </summary>
        /// <param name="req">Request instance to which the response is arrived.</param>
        /// <param name="resp">Response instance based of which the new request is created.</param>
        /// <returns>A complete ACK Request instance.</returns>
        internal Request ClientTransactionCreateACKRequest(Request req, Response resp)
        {
            // An ACK for a non-2xx final response reuses the INVITE's Request-URI and top Via, so
            // it belongs to the INVITE transaction.
            Request ack = new Request(new RequestLine(Method.CreateMethod(MethodType.Ack), req.RequestLine.Uri));
            Util.CopyHeader<Via>(ack, req);
            ack.AddHeader(_headerBuilder.CallID(req.CallID.Value));
            Util.CopyHeader<From>(ack, req);
            // To is taken from the response so that it carries the tag the server added.
            Util.CopyHeader<To>(ack, resp);
            ack.AddHeader(_headerBuilder.CSeq(req.CSeq.Value, MethodType.Ack));
            ack.AddHeader(new MaxForwards(70));
            ack.AddHeader(new ContentLength(0));
            // Record-Route is copied only for INVITE.
            if (req.RequestLine.Method.Type == MethodType.Invite)
            {
                Util.CopyRecordRoute(ack, req);
            }
            ack.TransportInfo = req.TransportInfo;
            return ack;
        }
        /// <summary>
        /// Gets the default message from the dictionary.
        /// </summary>
        /// <param name="num">The status code</param>
        /// <returns>Returns with a default value if it can find the code in the dictionary. If the status cannot be find in the dictionary, then it returns with Unknown.</returns>
        private string GetResponseReasonPhrase(int num)
        {
            return _reasonPhrases.GetReasonPhrase(num);
        }
        /// <summary>
        /// Set new contact value.
        /// </summary>
        /// <param name="req">The SIP message we configure.</param>
        /// <param name="contact">The message's new contact header value.</param>
        /// <param name="transportType">The transport type.</param>
        /// <returns>The message instance with the new contact header.</returns>
        private Request SetContact(Request req, SIPAddress contact, TransportType transportType)
        {
            RouteParam firstRouteParam = null;
            Route r = req.GetHeader(HeaderType.Route) as Route;
            // A sips first Route or Request-URI makes the Contact sips as well, since the request
            // line must not be secure while the Contact is not.
            if (r != null && r.RouteParam.Count() > 0)
            {
                firstRouteParam = r.RouteParam.First();
            }


            AddrSpecType contactType = AddrSpecType.Sip;
            if (req.RequestLine.Uri.Type == AddrSpecType.Sips || (firstRouteParam != null && firstRouteParam.NameAddress.AddrSpec.Type == AddrSpecType.Sips))
            {
                contactType = AddrSpecType.Sips;
            }

            req.AddHeader(contact.ToContactHeader(contactType, transportType));
            return req;
        }         
        /// <summary>
        ///  Checks the payload of the SIP message and sets the right length of the Content-Length header.
        /// </summary>
        /// <param name="msg">The Sip message where the content-length you want to set.</param>
        /// <returns>Returns with the correct declared Content-Length.</returns>
        private SIPMessage SetContentLength(SIPMessage msg)
        {
            // Length is in characters, not encoded bytes, so this matches the byte count only for
            // single-byte bodies.
            int bodyLength = 0;
            if (!string.IsNullOrEmpty(msg.Body))
            {
                bodyLength = msg.Body.Length;
            }

            ContentLength newContentLength = new ContentLength(bodyLength);
            ContentLength oldContentLength = msg.GetHeader(HeaderType.ContentLength) as ContentLength;

            // The old header is removed before the new one is added, so a message never carries
            // two Content-Length headers.
            if (oldContentLength == null)
            {
                msg.AddHeader(newContentLength);
            }
            else
            {
                msg.RemoveHeader(oldContentLength);
                msg.AddHeader(newContentLength);
            }
            return msg;
        }

        /// <summary>
        /// Affects only messages built after the call.
        /// </summary>
        public void SetUserAgentName(string userAgentName)
        {
            UserAgentName = userAgentName;
        }
    }
}
