/*
 * Tracks one STUN request/response exchange. Start marks it Pending and arms a one-shot timer.
 * ReceiveResponse then either completes the exchange or re-arms it for another attempt after an
 * error response. Each way of finishing (timeout, success, or an error that is not retried) goes
 * through OnFinished, which stops and disposes the timer before raising Finished, so Start must
 * not be called afterwards. Realm and nonce learned from 401 and 438 errors persist across
 * attempts, and AddAuthenticationAttributes adds them to the request, along with username and
 * message integrity once a realm is known.
 */
using System;
using System.Net;
using System.Timers;
using Ozeki.Common;

namespace Ozeki.Network
{
    /// <remarks>
    /// Például: egy bindngrequest contextje összegyűjti a bindingrequest, bindingresource üzeneteket,
    /// ezen felül kezeli az időzítést is mikor kell újraküldeni a request-et ha nem érkezett vissza
    /// a válasz határidőn belül.
    /// </remarks>
    public abstract class StunContext : EventArgs
    {
        /// <summary>
        /// These hold the values from the latest 401 or 438 response. They stay null until one
        /// arrives and are kept across attempts.
        /// </summary>
        private string _realm;
        private string _nonce;
        /// <summary>
        /// This is the remaining retry budget, starting at 5. The error handler often zeroes it and
        /// grants a single retry through forceRetry instead.
        /// </summary>
        private int _retries;
        private readonly int _retryLimit;
        /// <summary>
        /// A one-shot timer whose Elapsed event is raised on a thread-pool thread, because no
        /// SynchronizingObject is set.
        /// </summary>
        private readonly Timer _timer;
        private ILog _logger;

        public event EventHandler<EventArgs> Finished;

        /// <summary>
        /// Handlers are notified only after the timer has been stopped and disposed.
        /// </summary>
        protected void OnFinished()
        {
            CleanUp();
            var handler = Finished;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        protected StunContext()
        {
            State = ContextState.Idle;
            // Gives five retries and 1500 ms per attempt. TimeOutLimit must be set before the
            // timer is built, because the timer takes its interval from it.
            _retryLimit = 5;
            TimeOutLimit = 1500;
            _retries = _retryLimit;
            _logger = LogManager.GetLogger("NAT.StunContext");

            _timer = new Timer(TimeOutLimit);
            _timer.Elapsed += TimeOut;
            _timer.AutoReset = false;
        }

        internal ContextState State { get; private set; }

        /// <summary>
        /// Returns the request StunMessage belonging to the current StunContext.
        /// The <see cref="Request"/> is filled automatically with the parameters in the constructor.
        /// To customize it add new attribute(s) to the message with the <see cref="StunMessage.AddAttribute"/> method.
        /// </summary>
        public StunMessage Request { get; protected set; }

        /// <summary>
        /// Returns the response StunMessage as a result of a successful <see cref="Request"/>.
        /// The returned StunMessage may have any of the following <see cref="MessageType"/>
        ///  - SharedSecretError
        ///  - BindingError
        ///  - BindingErrorResponse
        ///  - BindingSuccesResponse
        /// </summary>
        public StunMessage Response { get; private set; }

        public NatRemoteServer RemoteServer { get; internal set; }

        public IPEndPoint MappedAddress { get; protected set; }

        public int TimeOutLimit { get; private set; }

        /// <summary>
        /// Every attempt, including each retry started by ReceiveResponse, gets the full 1500 ms
        /// window again.
        /// </summary>
        internal void Start()
        {
            State = ContextState.Pending;
            _timer.Start();
        }

        /// <summary>
        /// A timeout never retries. The context ends as TimedOut whatever budget remains.
        /// </summary>
        private void TimeOut(object sender, ElapsedEventArgs e)
        {
            State = ContextState.TimedOut;
            OnFinished();
        }

        /// <summary>
        /// Adds only what is known. Realm and nonce are added once received, and username with
        /// message integrity only when both a realm and a server user name exist.
        /// </summary>
        protected void AddAuthenticationAttributes()
        {
            if (RemoteServer != null)
            {
                if (_realm != null)
                {
                    var attr = new RealmAttribute { Value = _realm };
                    Request.AddAttribute(attr);
                }
                if (_nonce != null)
                {
                    var attr = new NonceAttribute { Value = _nonce };
                    Request.AddAttribute(attr);
                }
                if (RemoteServer.UserName != null && _realm != null)
                {
                    var attr = new UsernameAttribute { Value = RemoteServer.UserName };
                    Request.AddAttribute(attr);
                    var msgInt = new MessageIntegrityAttribute(false) { Password = RemoteServer.Password };
                    Request.AddAttribute(msgInt);
                }
            }
        }

        internal bool ReceiveResponse(StunMessage response)
        {
            // The timer is stopped first so the timeout does not finish the context while the
            // response is handled.
            if (_timer.Enabled)
                _timer.Stop();

            Response = response;

            // A response after a timeout, failure or success is stored but not acted on, and true
            // is returned as for a finished exchange.
            if (State != ContextState.Pending)
                return true;

            // Any response without ERROR-CODE counts as success, whatever its message type.
            if (!Response.ContainsAttribute(AttributeType.ERROR_CODE))
            {
                SuccessfulResponse();
                return true;
            }

            // Failed is provisional, because Start resets the state to Pending when a retry is
            // chosen.
            State = ContextState.Failed;
            bool retry = HandleErrorResponse();
            if (retry)
            {
                // For example, after a first 401 the handler zeroes the budget and forces a retry,
                // so the budget drops to -1 here and no later error can retry.
                _retries--;
                AddAuthenticationAttributes();
                Start();
                // False means the exchange continues with another attempt.
                return false; //retry release
            }

            OnFinished();
            return true;
        }

        protected virtual void SuccessfulResponse()
        {
            State = ContextState.Succeeded;

            // An Allocate response (RFC 5766 6.3) gives the relayed address in XOR-RELAYED-ADDRESS.
            var attr = (MappedAddressAttribute)(Response.GetAttribute(AttributeType.MAPPED_ADDRESS) ?? Response.GetAttribute(AttributeType.XOR_RELAYED_ADDRESS));
            // Without either attribute the context still succeeds, and MappedAddress keeps its
            // previous value.
            if (attr != null)
            {
                MappedAddress = new IPEndPoint(attr.Address, attr.Port);
            }
            OnFinished();
        }

        /// <summary>
        /// Decides whether to retry, updating realm, nonce and budget as side effects. The three
        /// early returns yield false.
        /// </summary>
        private bool HandleErrorResponse()
        {
            if (Request == null)
                return false;
            if (Response == null)
                return false;
            if (!Response.ContainsAttribute(AttributeType.ERROR_CODE))
                return false;

            var errCAttr = (ErrorCodeAttribute)Response.GetAttribute(AttributeType.ERROR_CODE);
            var realmAttr = (RealmAttribute)Response.GetAttribute(AttributeType.REALM);
            var nonceAttr = (NonceAttribute)Response.GetAttribute(AttributeType.NONCE);

            int code = (int)errCAttr.ErrorCode;
            LogManager.LogWithCode(_logger, NATLogSource.ErrorResponseReceived, errCAttr.ErrorCode, errCAttr.ReasonPhrase);
            bool forceRetry = false;

            // Both range bounds are exclusive. For example, 400 and 499 match no branch and leave
            // the budget untouched.
            if (code > 300 && code < 399)
            {
                //307 and 308 is not supported
            }
            else if (code > 400 && code < 499)
            {
                switch (errCAttr.ErrorCode)
                {
                    // On a first 401 carrying realm and nonce, both are stored and exactly one
                    // retry is allowed. A later 401 cannot retry: an unchanged nonce zeroes the
                    // budget, and a new nonce finds it already at -1.
                    case ErrorCode.Unauthorized:
                        if (realmAttr != null && nonceAttr != null)
                        {
                            // first try
                            if (_realm == null && _nonce == null)
                            {
                                if (_retries > 0)
                                {
                                    _retries = 0; 
                                    forceRetry = true;
                                }
                            }

                            //auth failed maximum one retry
                            else if(nonceAttr.Value == _nonce)
                                    _retries = 0; 
                            
                            _realm = realmAttr.Value;
                            _nonce = nonceAttr.Value;
                        }
                        else
                        {
                            if (realmAttr == null)
                                LogManager.LogWithCode(_logger, NATLogSource.RealmNotReceived);
                            if (nonceAttr == null)
                                LogManager.LogWithCode(_logger, NATLogSource.NonceNotReceived);

                            _retries = 0;//no retry if no realm and nonce is received
                        }
                        break;
                    // A 438 replaces only the nonce and retries once if any budget remains.
                    // Without both attributes, only the remaining budget decides.
                    case ErrorCode.StaleNonce:
                        if (realmAttr != null && nonceAttr != null)
                        {
                            _nonce = nonceAttr.Value;

                            if (_retries > 0)
                            {
                                _retries = 0;
                                forceRetry = true;
                            }
                        }
                        break;
                    case ErrorCode.UnknownAttribute:
                        if (Response.ContainsAttribute(AttributeType.UNKNOWN_ATTRIBUTES))
                        {
                            var attr = (UnknownAttributesAttribute)Response.GetAttribute(AttributeType.UNKNOWN_ATTRIBUTES);
                        }
                        break;
                }
            }
            else if (code >= 500 && code < 599)
            {
                //If the client receives a 500 error response, the client SHOULD wait
                //some random time, between 0 and 2 seconds, and retry the request with the same or a different
                //server.
                if (_retries > 0)
                {
                    _retries = 0;
                    forceRetry = true;
                }
            }

            // Codes without special handling keep the budget. For example, a 300 or 420 response
            // retries while the budget is positive, which is up to five times from a fresh
            // context.
            return _retries > 0 || forceRetry;
        }

        /// <summary>
        /// Called from OnFinished on every finishing path. After this the timer cannot be
        /// restarted.
        /// </summary>
        public void CleanUp()
        {
            if (_timer.Enabled)
                _timer.Stop();
            _timer.Elapsed -= TimeOut;
            _timer.Dispose();
        }
    }
}
