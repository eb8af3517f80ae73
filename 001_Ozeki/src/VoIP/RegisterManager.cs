/*
 * Drives one SIP account's registration lifecycle: sending REGISTER and unregister requests,
 * interpreting the server's responses, and refreshing the registration from a timer. State changes
 * are built under the shared Sync lock by SetState, which returns an event payload, and callers
 * raise OnRegStateChanged only after releasing the lock. The _registerRequested flag keeps at most
 * one request outstanding; a response or an error clears it. A success response starts the
 * ExpiresManager timer, whose Elapsed callback re-enters SendRegisterRequest. A 423 response makes
 * the manager adopt the server's minimum and resend at once.
 */
using Ozeki.Common;
using Ozeki.Network;
using System;
using System.Net.NetworkInformation;
using System.Text;
using System.Timers;

namespace Ozeki.VoIP
{
    public class RegisterManager : AbstractRegisterManager, IRegisterReceiver
    {
        ISIPClientConfiguration _config;
        IRegisterSenderUA _regManager;
        IIDFactory _idFactory;
        ExpiresManager _expiresManager;

        /// <summary>
        /// True from sending a request until a response or error arrives; both send methods refuse
        /// to start while it is set.
        /// </summary>
        bool _registerRequested;
        /// <summary>
        /// Created once per fresh registration and reused for every refresh and the unregister, so
        /// all of them share one Call-ID as RFC 3261 expects for a registration.
        /// </summary>
        string _regCallID;
        /// <summary>
        /// Set by a 423 response so the immediate retry does not report a RegistrationRequested
        /// transition.
        /// </summary>
        bool _intervalTooBrief;

        public RegisterManager(SIPUAManagerBaseArgs args, ISIPClientConfiguration config, ITransportManager transportManager) : base(args, transportManager)
        {
            this._config = config;
            _regManager = DependencyContainer.Resolve<IRegisterSenderUA>();
            _idFactory = DependencyContainer.Resolve<IIDFactory>();

            State = RegState.NotRegistered;

            // All three values start from the account setting; a 423 or a success response later
            // overwrites some of them.
            InstanceInfo.RegInfo.DefaultExpirationTime = _config.ExpirationTime;
            InstanceInfo.RegInfo.Expires = _config.ExpirationTime;
            InstanceInfo.RegInfo.ServerMinExpires = _config.ExpirationTime; //initial serverMinAcceptedExpire is equal to account expire time

            _expiresManager = new ExpiresManager(config.ExpirationTime, config.RegisterBeforeExpires, Logger);
            // The timer callback refreshes only while the state is RegistrationSucceeded.
            _expiresManager.Elapsed += Expires_Elapsed;
        }

        public override void Close()
        {
            // Unsubscribing first keeps a tick that fires during shutdown from starting a new
            // REGISTER.
            _expiresManager.Elapsed -= Expires_Elapsed;
            _expiresManager.Close();
        }

        /// <summary>
        /// Returns false only when a request is already outstanding; returns true even when
        /// transport setup fails, which is reported through an Error state event instead.
        /// </summary>
        public override bool SendRegisterRequest()
        {
            RegistrationStateChangedArgs ret = null;
            // The first locked phase decides the state change, so its event is raised before any
            // transport work is attempted in the second phase.
            lock (this.Sync)
            {
                if (_registerRequested)
                    return false;

                LogManager.LogWithCode(Logger, 70033, "Registering phone line");
                _registerRequested = true;

                // A refresh from RegistrationSucceeded keeps that state instead of moving back to
                // RegistrationRequested.
                if (State != RegState.RegistrationSucceeded
                    && !_intervalTooBrief)
                {
                    ret = SetState(RegState.RegistrationRequested);
                }
                _intervalTooBrief = false; //is checked only once
            }

            if (ret != null)
                OnRegStateChanged(ret);
            ret = null;

            lock (this.Sync)
            {
                bool error = false;

                // When InstanceInfo is not active, a new Call-ID and rinstance are generated;
                // otherwise the existing ones are kept and only the transport may be rebuilt.
                if (!InstanceInfo.IsActive) //first time we send our REGISTER message we have to create a fresh new registration
                {
                    if (!CreateNewRegistration())
                    {
                        ret = HandleRegisterError(RegError.ConnectionError, 0, "Connection error");
                        error = true;
                    }
                }
                else
                {
                    var remoteEndpoint = SIPAccountRequestLineEx.GetRemoteEndPoint(_config.SIPAccount, _config.TransportType);
                    if (remoteEndpoint == null)
                    {
                        ret = HandleRegisterError(RegError.ConnectionError, 0, "Could not reach remote host");
                        error = true;
                    }
                    else if (!InstanceInfo.Transport.RemoteEndPoint.Equals(remoteEndpoint)) //if we register with new IP, create a new transport
                    {
                        RemoveLineData();
                        if (!CreateTransport())
                        {
                            ret = HandleRegisterError(RegError.ConnectionError, 0, "Connection error");
                            error = true;
                        }
                    }
                }

                // The requested lifetime is DefaultExpirationTime, which a 423 response may have
                // raised to the server's minimum.
                if (!error)
                    _regManager.SendRegisterRequest(UAInstance, _config.SIPAccount, InstanceInfo.RegInfo.DefaultExpirationTime, _regCallID);
                else
                    _registerRequested = false;
            }

            if (ret != null)
                OnRegStateChanged(ret);

            return true;
        }

        /// <summary>
        /// Allowed only from RegistrationSucceeded with nothing outstanding; it reuses the
        /// registration Call-ID and asks for an expiry of 0.
        /// </summary>
        public override bool SendUnregisterRequest()
        {
            RegistrationStateChangedArgs ret = null;
            lock (this.Sync)
            {
                if (_registerRequested)
                    return false;

                if (State != RegState.RegistrationSucceeded)
                    return false;

                LogManager.LogWithCode(Logger, 70033, "Unregistering phone line");

                ret = SetState(RegState.UnregRequested);
                _registerRequested = true;
                _regManager.SendRegisterRequest(UAInstance, _config.SIPAccount, 0, _regCallID);
            }
            if (ret != null)
                OnRegStateChanged(ret);

            return true;
        }

        /// <summary>
        /// The order matters: the rinstance must be stored before CreateTransport, because
        /// CreateTransport copies it into the Contact header.
        /// </summary>
        bool CreateNewRegistration()
        {
            LogManager.LogWithCode(Logger, 70033, "Creating new registration");
            string newRInstance = GenerateRInstance();

            _regCallID = _idFactory.CreateCallID();
            InstanceInfo.RegInfo.RegisterInstanceID = newRInstance;

            OnNewRegister();

            return CreateTransport();
        }

        bool CreateTransport()
        {
            // Fails early when the operating system reports no network, without touching the
            // transport manager.
            if (!NetworkInterface.GetIsNetworkAvailable()) return false;

            if (TransportManager.ReNew() == null)
                return false;

            if (InstanceInfo.RegInfo.RegisterInstanceID != null)
                InstanceInfo.Contact.AddOrUpdateParam("rinstance", InstanceInfo.RegInfo.RegisterInstanceID);
            return true;
        }

        /// <summary>
        /// Uses only the first half of the GUID bytes: 16 bytes give 8, each written as two
        /// lowercase hex digits, so the value has 16 characters, for example byte 0x0a becomes
        /// "0a".
        /// </summary>
        string GenerateRInstance()
        {
            byte[] guidData = Guid.NewGuid().ToByteArray();
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < guidData.Length / 2; i++)
                sb.AppendFormat("{0:x2}", guidData[i]);
            return sb.ToString();
        }

        RegistrationStateChangedArgs Response200(RegisterContext args)
        {
            // An accepted REGISTER with a zero expiry is treated as an error, which stops the
            // timer and removes the transport through SetState.
            if (args.Expires == 0)
                return HandleRegisterError(RegError.InvalidExpires, args.Response.StatusLine.StatusCode, "Invalid expires in response");
            else if (args.Expires != 0)
                _expiresManager.SetExpiresTimerInterval(args.Expires);

            InstanceInfo.RegInfo.LastRegisterDate = DateTime.Now;
            InstanceInfo.RegInfo.Contacts = args.Response.GetContacts();
            InstanceInfo.RegInfo.Expires = args.Expires;
            // After a success, ServerMinExpires follows whatever lifetime the server last granted,
            // while DefaultExpirationTime is left unchanged.
            if (args.Expires != InstanceInfo.RegInfo.ServerMinExpires)
                InstanceInfo.RegInfo.ServerMinExpires = args.Expires;

            return SetState(RegState.RegistrationSucceeded, args.Response.StatusLine.StatusCode, args.Response.StatusLine.ReasonPhrase);
        }

        RegistrationStateChangedArgs Response200Unregister(RegisterContext args)
        {
            return SetState(RegState.NotRegistered, args.Response.StatusLine.StatusCode, args.Response.StatusLine.ReasonPhrase);
        }

        RegistrationStateChangedArgs ResponseFailure(RegisterContext args)
        {
            return HandleRegisterError(RegError.RequestFailure, args.Response.StatusLine.StatusCode, args.Response.StatusLine.ReasonPhrase);
        }

        /// <summary>
        /// The Error state is recorded but null is returned, so no Error event is raised; the
        /// resend then runs while the caller still holds Sync, which Monitor allows because it is
        /// re-entrant.
        /// </summary>
        RegistrationStateChangedArgs HandleIntervalTooBrief(RegisterContext args)
        {
            int minExpires = args.MinExpires;
            LogManager.LogWithCode(Logger, 70040, minExpires);

            _intervalTooBrief = true;
            InstanceInfo.RegInfo.ServerMinExpires = minExpires;
            // Raising the requested lifetime to the server minimum makes the immediate resend ask
            // for, say, 3600 seconds instead of the account's configured value.
            InstanceInfo.RegInfo.DefaultExpirationTime = minExpires;
            _expiresManager.SetExpiresTimerInterval(minExpires);

            SetState(RegState.Error, args.Response.StatusLine.StatusCode, args.Response.StatusLine.ReasonPhrase, RegError.IntervalTooBrief);
            SendRegisterRequest();
            return null;
        }

        void RemoveLineData()
        {
            TransportManager.Remove();
        }

        /// <summary>
        /// Returns null when both state and error are unchanged, so repeated identical transitions
        /// raise no event.
        /// </summary>
        public RegistrationStateChangedArgs SetState(RegState state, int statusCode = 0, string reason = null, RegError error = RegError.NoError)
        {
            RegistrationStateChangedArgs ret = new RegistrationStateChangedArgs();
            lock (this.Sync)
            {
                if (State == state && InstanceInfo.RegInfo.Error == error)
                    return null;

                ret.SetStatusCode(statusCode);
                ret.SetReasonPhrase(reason);
                ret.SetPrevState(State);
                ret.SetState(state);
                ret.SetError(error);

                InstanceInfo.RegInfo.State = state;
                InstanceInfo.RegInfo.Error = error;
                InstanceInfo.RegInfo.ReasonPhrase = reason;
                InstanceInfo.RegInfo.StatusCode = statusCode;

                // Leaving the registration stops refreshes and resets the CSeq counter so that a
                // later registration starts its sequence again.
                if (state == RegState.NotRegistered 
                    || state == RegState.Error) //reset
                {
                    _expiresManager.Stop();
                    this.CSequencer.Reset();

                    // After a 423, the transport is kept for UDP so the immediate resend can use
                    // it, but it is removed for TCP and TLS, and CreateTransport builds a new one
                    // on the resend.
                    if (error == RegError.IntervalTooBrief)
                    {
                        var transport = _config.TransportType;
                        if (transport == TransportType.Tcp || transport == TransportType.Tls)
                            RemoveLineData();
                    }
                    else
                        RemoveLineData();
                }

                if (state == RegState.RegistrationSucceeded)
                {
                    _expiresManager.Start();
                }

                if (error == RegError.NoError)
                    LogManager.LogWithCode(Logger, 70048, state, "");
                else
                    LogManager.LogWithCode(Logger, 70049, state, error, reason);
            }
            return ret;
        }

        /// <summary>
        /// Runs on a timer thread; the state is checked under the lock, but the request is sent
        /// after the lock is released, so the state can change between the check and the send.
        /// </summary>
        private void Expires_Elapsed(object sender, ElapsedEventArgs e)
        {
            lock (this.Sync)
            {
                if (State != RegState.RegistrationSucceeded)
                    return;
            }

            SendRegisterRequest();
        }

        public void OnRegisterError(RegError error, string reason)
        {
            RegistrationStateChangedArgs args = HandleRegisterError(error, 0, reason);
            if (args != null)
                OnRegStateChanged(args);
        }

        /// <summary>
        /// Raises the event after HandleReceivedResponse has released the lock.
        /// </summary>
        public void OnRegisterResponseReceived(RegisterContext args)
        {
            RegistrationStateChangedArgs e = HandleReceivedResponse(args);
            if (e != null)
            {
                OnRegStateChanged(e);
            }
        }

        RegistrationStateChangedArgs HandleRegisterError(RegError error, int statusCode, string reason)
        {
            lock (this.Sync)
            {
                _registerRequested = false;
                return SetState(RegState.Error, statusCode, reason, error);
            }
        }

        RegistrationStateChangedArgs HandleReceivedResponse(RegisterContext args)
        {
            int statusCode = args.Response.StatusLine.StatusCode;
            lock (this.Sync)
            {
                // Any response clears the outstanding flag, including provisional or redirect
                // codes that return null and leave the state unchanged.
                _registerRequested = false;
                var nameAndVer = args.Response.GetUserAgentNameVersion();
                InstanceInfo.RegInfo.UserAgentName = nameAndVer.Item1;
                InstanceInfo.RegInfo.UserAgentVersion = nameAndVer.Item2;
                if (statusCode == 200)
                {
                    // A 200 is handled by which request it answers: an unregister success goes to
                    // NotRegistered, any other success to RegistrationSucceeded.
                    if (args.IsUnregisterRequest)
                        return Response200Unregister(args);
                    else
                        return Response200(args);
                }
                else if (statusCode == 423)
                    return HandleIntervalTooBrief(args);
                else if (statusCode > 399)
                    return ResponseFailure(args);
            }
            return null;
        }
    }
}
