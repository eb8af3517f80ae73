/*
 * Sits between an upper and a lower SIP protocol layer and routes every message through logging
 * and a fixed chain of handlers. Outgoing messages are logged, requests are also stored in a
 * content buffer, and then all of them are passed to the lower layer. Incoming requests go through
 * the general error handler and the server-side auth manager. They are then offered to UAS
 * extensions, then to general extensions, and are answered with 405 if nobody takes them. Incoming
 * responses skip 100, go through the client-side auth manager, and are then offered to UAC
 * extensions and general extensions. When a transaction terminates, its buffered request and UA
 * instances are dropped.
 */
using System;
using System.Collections.Generic;
using Ozeki.Common;
using Ozeki.Network;
using Ozeki.VoIP;


namespace Ozeki.VoIP
{
    public class UserAgentLayer : IUserAgentLayer, ISIPProtocolLayer
    {
        /// <summary>
        /// Selects which Allow header setter NotAllowedHere applies to 405 responses.
        /// </summary>
        public bool ServerMode { get; set; }

        /// <summary>
        /// Collaborators come from the container. The auth managers and the error handler get a
        /// reference to this layer, and the TransactionTerminated subscription keeps the request
        /// buffer from growing. ItsLowerLayer is not set here, so it must be assigned before
        /// anything is transmitted.
        /// </summary>
        public UserAgentLayer(DependencyContainer container)
        {
            _uacExtensions = new List<IUACExtension>();
            _uasExtensions = new List<IUASExtension>();
            userAgentExtensions = new List<IUserAgentExtension>();
            requestContentBuffer = container.Resolve<RequestContentBuffer>();
            transactionContainer = container.Resolve<ITransactionContainer>();
            messageFactory = container.Resolve<MessageFactory>();
            uaContainer = container.Resolve<UAInstanceContainer>();
            generalErrorhandler = container.Resolve<GeneralErrorHandler>();
            authManager = container.Resolve<AuthManagerUAC>();
            authManagerUAS = container.Resolve<IAuthManagerUAS>();
            sipMessageLogger = container.Resolve<ISIPMessageLogger>();
            authManager.SetUserAgent(this);
            authManagerUAS.SetUserAgent(this);
            generalErrorhandler.SetUserAgent(this);
            logger = LogManager.GetLogger("SIP.UserAgentLayer");
            transactionContainer.TransactionTerminated += new EventHandler<GenericEventArgs<OzTuple<AbstractTransaction, TransactionTermination>>>(transactionContainer_TransactionTerminated);
        }

        public virtual void TransmitMessage(SIPMessage msg)
        {
            sipMessageLogger.HandleSentMessage(msg);
            if (msg is Request)
            {
                // Buffered requests stay until their transaction terminates and the handler below
                // removes them.
                requestContentBuffer.AddRequest((Request)msg);
            }

            // A null ItsLowerLayer throws here.
            ItsLowerLayer.TransmitMessage(msg);
        }

        public ISIPProtocolLayer ItsUpperLayer { get; set; }

        public ISIPProtocolLayer ItsLowerLayer { get; set; }

        /// <summary>
        /// A message that is neither a Request nor a Response is logged and then silently dropped.
        /// </summary>
        public virtual void HandleMessage(SIPMessage msg)
        {
            sipMessageLogger.HandleReceivedMessage(msg);
            Request req = msg as Request;
            if (req != null)
            {
                HandleRequest(req);
                return;
            }

            Response resp = msg as Response;
            if (resp != null)
            {
                HandleResponse(resp);
                return;
            }
        }

        public void RegisterUserAgentExtension(IUserAgentExtension userAgentExtension)
        {
            // Duplicates are not checked, so an extension registered twice handles each matching
            // message twice.
            userAgentExtensions.Add(userAgentExtension);
            userAgentExtension.UserAgent = this;
        }

        public void RegisterUserAgentExtension(IUACExtension uacExtension)
        {
            _uacExtensions.Add(uacExtension);
            uacExtension.UserAgent = this;
        }

        public void RegisterUserAgentExtension(IUASExtension uasExtension)
        {
            _uasExtensions.Add(uasExtension);
            uasExtension.UserAgent = this;
        }

        void HandleRequest(Request req)
        {
            bool appropriate = false;
            // A true result means the error handler has already dealt with the request.
            if (generalErrorhandler.HandleMessage(req))
            {
                return;
            }

            // A false result from the server-side auth check stops all further processing of the
            // request.
            if (!authManagerUAS.HandleRequest(req))
            {
                return;
            }

            // Every matching UAS extension handles the request, not only the first one.
            foreach (IUASExtension uas in _uasExtensions)
            {
                if (uas.CanHandleRequest(req))
                {
                    uas.HandleRequest(req);
                    appropriate = true;
                }
            }

            // General extensions are consulted only when no UAS extension matched.
            if (!appropriate)
            {
                foreach (IUserAgentExtension userAgentExtension in userAgentExtensions)
                {
                    if (userAgentExtension.IsAppropriateMessage(req))
                    {
                        userAgentExtension.HandleMessage(req);
                        appropriate = true;
                    }
                }
            }

            if (!appropriate)
            {
                TransactionID id = TransactionID.GetTransactionID(req);
                LogManager.LogWithCode(logger, 31501, id);
                // Unhandled requests are answered with 405, except ACK, which never gets a
                // response.
                if (req.RequestLine.Method.Type != MethodType.Ack)
                {
                    NotAllowedHere(req);
                }
            }
        }

        void HandleResponse(Response resp)
        {
            // 100 Trying responses are dropped before auth and extension routing.
            if (resp.StatusLine.StatusCode == 100)
            {
                return;
            }

            // A true result means the client-side auth manager consumed the response.
            if (authManager.HandleResponse(resp))
            {
                return;
            }

            bool appropriate = false;
            // As with requests, every matching UAC extension gets the response, and general
            // extensions act only as a fallback.
            foreach (IUACExtension uac in _uacExtensions)
            {
                if (uac.CanHandleResponse(resp))
                {
                    uac.HandleResponse(resp);
                    appropriate = true;
                }
            }

            if (!appropriate)
            {
                foreach (IUserAgentExtension userAgentExtension in userAgentExtensions)
                {
                    if (userAgentExtension.IsAppropriateMessage(resp))
                    {
                        userAgentExtension.HandleMessage(resp);
                        appropriate = true;
                    }
                }
            }

            // Unmatched responses are only logged; nothing is sent back.
            if (!appropriate)
            {
                TransactionID id = TransactionID.GetTransactionID(resp);
                LogManager.LogWithCode(logger, 31501, id);
            }
        }

        void NotAllowedHere(Request req)
        {
            // The 405 is sent through TransmitMessage so that it is logged like any other outgoing
            // message; because it is a Response, it is not buffered.
            Response resp = messageFactory.GenerateResponse(req, 405);
            if (ServerMode)
            {
                messageFactory.SetServerAllow(resp);
            }
            else
            {
                messageFactory.SetAllow(resp);
            }

            TransmitMessage(resp);
        }

        private void transactionContainer_TransactionTerminated(object sender, GenericEventArgs<OzTuple<AbstractTransaction, TransactionTermination>> e)
        {
            // Both cleanups are keyed by the terminated transaction's ID, so the buffer and the UA
            // container are released together.
            requestContentBuffer.RemoveRequest(e.Item.Item1.TransactionID);
            uaContainer.RemoveByTransaction(e.Item.Item1.TransactionID);
        }

        private List<IUserAgentExtension> userAgentExtensions;
        private List<IUACExtension> _uacExtensions;
        private List<IUASExtension> _uasExtensions;
        private RequestContentBuffer requestContentBuffer;
        private ITransactionContainer transactionContainer;
        private UAInstanceContainer uaContainer;
        private MessageFactory messageFactory;
        private GeneralErrorHandler generalErrorhandler;
        private AuthManagerUAC authManager;
        private IAuthManagerUAS authManagerUAS;
        private ILog logger;
        private ISIPMessageLogger sipMessageLogger;
    }
}
