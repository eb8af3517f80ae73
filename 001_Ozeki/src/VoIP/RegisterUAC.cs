/*
 * Sends REGISTER requests for user agent instances and turns the final replies into
 * RegisterContext objects for each instance's IRegisterReceiver. SendRegisterRequest records the
 * instance under the request's transaction ID before transmitting. HandleResponse uses that
 * mapping, together with the sent request kept in RequestContentBuffer, to pair a response with
 * its request. The granted expiry is read from an Expires header, or else from a Contact entry
 * that matches this agent's contact by full address, by host and transport, or by the
 * received/rport pair of the top Via. Authentication give-ups, transaction timeouts and transport
 * failures reach OnRegisterError through handlers subscribed in the constructor.
 */
using System;
using System.Collections.Generic;
using Ozeki.VoIP;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    public class RegisterUAC : IRegisterSenderUA, IUACExtension
    {
        public RegisterUAC(Ozeki.Common.DependencyContainer container)
        {
            _messageFactory = container.Resolve<MessageFactory>();
            _requestContentBuffer = container.Resolve<RequestContentBuffer>();
            _idFactory = container.Resolve<IIDFactory>();
            _transactionContainer = container.Resolve<ITransactionContainer>();
            _authManager = container.Resolve<AuthManagerUAC>();
            _uaContainer = container.Resolve<UAInstanceContainer>();
            // Both handlers check the request method themselves, so these events may carry
            // requests of any method without wrongly reporting a registration error.
            _authManager.MaxAttemptsReached += new EventHandler<AuthRequestEventArgs>(AuthManager_MaxAttemptsReached);
            _transactionContainer.TransactionError += new EventHandler<TransactionErrorEventArgs>(TransactionContainer_TransactionError);
        }

        public IUserAgentLayer UserAgent { get; set; }

        public bool CanHandleResponse(Response resp)
        {
            if (!SIPMessageUtils.IsResponse(resp, MethodType.Register))
            {
                return false;
            }

            return true;
        }

        public void HandleResponse(Response resp)
        {
            // Provisional replies are dropped here, so only final responses reach the receiver.
            if (SIPMessageUtils.IsMessage1xx(resp))
            {
                return;
            }

            // Relies on the mapping SendRegisterRequest added under this transaction ID; a
            // response whose transaction has no mapping finds no instance and is ignored.
            IUserAgentInstance uaInstance = _uaContainer.GetByTransaction(resp);
            if (uaInstance == null)
            {
                return;
            }

            IOzLogSource los = uaInstance as IOzLogSource;
            if (los != null)
            {
                OzLogger.Log(los.LogSource, LogLevel.Info, " <--> ", resp.EncodedRespMessage);
            }

            IRegisterReceiver receiver = GetReceiver(resp);
            if (receiver == null)
            {
                return;
            }

            // The sent request is read without being removed. It stays in the buffer until
            // UserAgentLayer clears it when the transaction terminates, or until a transaction
            // error removes it.
            TransactionID tid = TransactionID.GetTransactionID(resp);
            Request regReq = _requestContentBuffer.GetRequest(tid);
            if (regReq == null)
            {
                return;
            }

            var registerContext = new RegisterContext();
            registerContext.RegisterRequest = regReq;
            registerContext.Response = resp;
            // Unregister means the request carried an Expires header of 0. The expiry values come
            // from the response, and MinExpires is 0 when the server sent no Min-Expires header.
            registerContext.IsUnregisterRequest = IsUnregister(regReq);
            registerContext.Expires = GetExpiresValue(resp, uaInstance.InstanceInfo.Contact);
            registerContext.MinExpires = GetMixExpiresValue(resp);
            receiver.OnRegisterResponseReceived(registerContext);
        }

        /// <summary>
        /// Builds the REGISTER with a fresh branch and From tag, the caller's Call-ID, the
        /// instance's next CSeq and the given expires, addressed to the account's host and port for
        /// the instance's transport protocol. The transaction mapping is added before
        /// TransmitMessage because HandleResponse can find the instance only through that mapping,
        /// and a reply may arrive as soon as the request leaves. TransmitMessage also stores the
        /// request in RequestContentBuffer.
        /// </summary>
        public void SendRegisterRequest(IUserAgentInstance uaInstance, SIPAccount account, int expires, string regCallID)
        {
            SIPAddress contact = uaInstance.InstanceInfo.Contact;
            TransportInfo transport = uaInstance.InstanceInfo.Transport;
            Request regMsg = _messageFactory.GenerateRegisterRequest(uaInstance.InstanceInfo.Identity,
                                                                     SIPAccountRequestLineEx.GetSIPHostPort(account,
                                                                                                            transport.
                                                                                                                Protocol),
                                                                     regCallID, _idFactory.CreateBranch(), expires,
                                                                     uaInstance.GetNextCSeq(),
                                                                     _idFactory.CreateFromTag(), contact, transport);
            _uaContainer.AddByTransaction(regMsg, uaInstance);
            UserAgent.TransmitMessage(regMsg);
        }

        /// <summary>
        /// Returns the Expires header's delta seconds when present. Otherwise it walks the Contact
        /// headers in order, tries three matches per header and stops at the first nonzero value; 0
        /// means nothing was found. The Via-derived host:port string is computed first, even when
        /// an Expires header makes it unnecessary.
        /// </summary>
        private int GetExpiresValue(SIPMessage msg, SIPAddress uaContact)
        {
            TransportType lineTransportType = uaContact.GetTransport();
            Via via = msg.GetFirstVia();
            string rportReceived = GetRPortReceivedTransportInfo(via.FirstViaParam);

            ExpiresHeader expiresHeader = msg.GetHeader<ExpiresHeader>();
            if (expiresHeader != null)
            {
                return expiresHeader.DeltaSeconds;
            }

            List<Contact> contactHeaders = msg.GetHeaders<Contact>();
            int expiresValue = 0;
            foreach (Contact contactHeader in contactHeaders)
            {
                expiresValue = GetExpiresValue(contactHeader, uaContact); // contact is parsed during network event processing
                if (expiresValue != 0)
                {
                    break;
                }

                // The second attempt compares only the host of this agent's contact, with
                // transport checked. The third compares the address the server reported in the Via
                // received and rport parameters, which is where the server saw the request come
                // from.
                expiresValue = GetExpiresValue(contactHeader, uaContact.Address, msg.TransportInfo.Protocol,
                    lineTransportType);
                if (expiresValue != 0)
                {
                    break;
                }

                if (rportReceived != null)
                {
                    expiresValue = GetExpiresValue(contactHeader, rportReceived, msg.TransportInfo.Protocol, lineTransportType);
                    if (expiresValue != 0)
                    {
                        break;
                    }
                }
            }

            return expiresValue;
        }

        // contact header: Contact: expires=3600; Test<sip:Zyx@192.168.0.83>;expires=3600" or "Contact: expires=3600"
        private int GetExpiresValue(Contact contactHeader, SIPAddress contact)
        {
            int expiresValue = 0;
            if (contactHeader == null)
            {
                return expiresValue;
            }

            if (contactHeader.IsStar)
            {
                return expiresValue;
            }

            foreach (ContactParam cp in contactHeader.ContactParam)
            {
                if (cp == null)
                {
                    continue;
                }

                if (InternalSIPAddressEx.ContactCompare(InternalSIPAddressEx.ToSIPAddress(cp.Address), contact)) // ContactParam.Address = User@Host
                {
                    expiresValue = GetExpiresFromContact(cp);
                    if (expiresValue != 0)
                    {
                        return expiresValue;
                    }
                }
            }

            return expiresValue;
        }

        /// <summary>
        /// An entry's transport is its transport URI parameter if present (name matched
        /// case-insensitively), otherwise the transport of the response itself. An entry counts
        /// only when that transport equals the transport of this agent's contact and its Hostname
        /// equals lineContactAddress exactly. For example, an entry with no transport parameter in
        /// a response received over UDP is compared as UDP.
        /// </summary>
        private int GetExpiresValue(Contact contact, string lineContactAddress,
            TransportType msgTransportType,
            TransportType lineTransportType)
        {
            int expiresValue = 0;
            if (contact == null)
            {
                return expiresValue;
            }

            if (contact.IsStar)
            {
                return expiresValue;
            }

            foreach (ContactParam cp in contact.ContactParam)
            {
                if (cp == null)
                {
                    break;
                }

                // in the RFC the comparision may be more precise: user name and port as well, too
                TransportType contactParamTransportType = msgTransportType;
                foreach (UriParameter uriParameter in cp.Address.UriParameters)
                {
                    if (uriParameter.Name.ToLower().Equals("transport"))
                    {
                        contactParamTransportType = TransportTypeEx.FromString(uriParameter.Value);
                        break;
                    }
                }

                if (lineTransportType == contactParamTransportType)
                {
                    if (lineContactAddress == cp.Hostname) // compare for host IP
                    {
                        expiresValue = GetExpiresFromContact(cp);
                        if (expiresValue != 0)
                        {
                            break;
                        }
                    }

                }
            }

            return expiresValue;
        }

        /// <summary>
        /// Returns the value of the first expires parameter, matched case-insensitively. If that
        /// value is not an integer, the search stops and 0 is returned without checking later
        /// parameters, so expires=3600 gives 3600 and expires=abc gives 0.
        /// </summary>
        private int GetExpiresFromContact(ContactParam cp)
        {
            foreach (GenericParam gp in cp.ContactParams)
            {
                if (gp.Name.ToLower().Equals("expires"))
                {
                    int val;
                    bool success = int.TryParse(gp.Value, out val);
                    if (!success)
                    {
                        break;
                    }

                    return val;
                }
            }

            return 0;
        }

        private string GetRPortReceivedTransportInfo(ViaParam firstVia)
        {
            if (firstVia == null)
            {
                return null;
            }
            ViaParams rport = firstVia.GetExtensionParam("rport");
            if (rport == null)
            {
                return null;
            }

            if (rport.Value == null)
            {
                return null;
            }

            ViaParams received = firstVia.GetParam(ViaParamsType.Received);
            if (received == null)
            {
                return null;
            }
            if (received.Value == null)
            {
                return null;
            }

            int port;
            if (int.TryParse(rport.Value, out port))
            {
                return string.Format("{0}:{1}", received.Value, port);
            }

            return null;
        }

        /// <summary>
        /// Gives the Min-Expires delta seconds, or 0 when the header is absent.
        /// </summary>
        private int GetMixExpiresValue(SIPMessage msg)
        {
            MinExpires minExpires = msg.GetHeader<MinExpires>();
            if (minExpires != null)
            {
                return minExpires.DeltaSeconds;
            }

            return 0;
        }

        /// <summary>
        /// True only for a REGISTER carrying an Expires header equal to 0. A request with no
        /// Expires header counts as a registration even if its Contact entries carry expires=0.
        /// </summary>
        private bool IsUnregister(Request req)
        {
            if (!SIPMessageUtils.IsRequest(req, MethodType.Register))
            {
                return false;
            }

            ExpiresHeader expires = req.GetHeader(HeaderType.Expires) as ExpiresHeader;
            if (expires == null)
            {
                return false;
            }

            if (expires.DeltaSeconds != 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The receiver is looked up through the original request's transaction, so this reports
        /// only when that transaction still maps to an instance. Requests other than REGISTER are
        /// dropped after the lookup.
        /// </summary>
        private void AuthManager_MaxAttemptsReached(object sender, AuthRequestEventArgs e)
        {
            IRegisterReceiver registerReceiver = GetReceiver(e.OriginalRequest);
            if (registerReceiver == null)
            {
                return;
            }
            if (e.OriginalRequest.RequestLine.Method.Type != MethodType.Register)
            {
                return;
            }

            registerReceiver.OnRegisterError(RegError.MaxRegAttemptsReached, "Max auth attempts reached");
        }

        private void TransactionContainer_TransactionError(object sender, TransactionErrorEventArgs e)
        {
            // Removing the stored request here means it does not outlive the failed transaction.
            // When nothing is stored for that transaction, the error is ignored.
            Request req = _requestContentBuffer.GetAndRemoveRequest(e.Transaction.TransactionID);
            if (req == null)
            {
                return;
            }

            IRegisterReceiver registerReceiver = GetReceiver(req);
            if (registerReceiver == null)
            {
                return;
            }

            // Only timeouts and transport errors are reported; any other error type returns
            // without calling the receiver.
            if (e.ErrorType == TransactionErrorInfo.TIMEOUT)
            {
                if (e.Transaction.RequestMessage.CSeq.Method.Type == MethodType.Register)
                {
                    registerReceiver.OnRegisterError(RegError.RequestTimedOut, "Transaction timed out");
                }

                return;
            }

            if (e.ErrorType == TransactionErrorInfo.TRANSPORT_ERROR)
            {
                if (req.RequestLine.Method.Type == MethodType.Register)
                {
                    registerReceiver.OnRegisterError(RegError.TransportError, "Connection error");
                }

                return;
            }
        }

        /// <summary>
        /// Returns null when the message's transaction has no instance, or when the instance has no
        /// IRegisterReceiver, since GetManager turns a failed resolve into null.
        /// </summary>
        private IRegisterReceiver GetReceiver(SIPMessage msg)
        {
            IUserAgentInstance uaInstance = _uaContainer.GetByTransaction(msg);
            if (uaInstance == null)
            {
                return null;
            }

            return uaInstance.GetManager<IRegisterReceiver>();
        }
        private MessageFactory _messageFactory;
        private RequestContentBuffer _requestContentBuffer;
        private IIDFactory _idFactory;
        private ITransactionContainer _transactionContainer;
        private AuthManagerUAC _authManager;
        private UAInstanceContainer _uaContainer;
    }
}
