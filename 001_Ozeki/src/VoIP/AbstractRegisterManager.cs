/*
 * Base for registration managers: subclasses supply the register and unregister sends, and this
 * class keeps the registration state in the shared instance info, raises the registration events,
 * and turns a transport connection error into the Error state. The constructor subscribes to the
 * transport's ConnectionError when a transport is given, and Close removes that subscription, so
 * Close is what detaches a manager from its transport.
 */
using System;

namespace Ozeki.VoIP
{
    public abstract class AbstractRegisterManager : SIPUAManagerBase, IRegisterManager
    {
        protected ITransportManager TransportManager { get; private set; }
        public abstract bool SendRegisterRequest();

        public abstract bool SendUnregisterRequest();

        /// <summary>
        /// State reads and writes InstanceInfo.RegInfo directly, so any code holding the same
        /// instance info sees the same registration state.
        /// </summary>
        protected RegState State{ get { return InstanceInfo.RegInfo.State; } set { InstanceInfo.RegInfo.State = value; } }

        protected AbstractRegisterManager(SIPUAManagerBaseArgs args, ITransportManager transportManager) :
            base(args)
        {
            TransportManager = transportManager;
            // A null transport is accepted; then no connection error is ever reported, and Close
            // skips the unsubscribe.
            if (transportManager != null)
            {
                transportManager.ConnectionError += TransportManager_ConnectionError;
            }
        }

        public event EventHandler NewRegister;
        public event EventHandler<RegistrationStateChangedArgs> RegStateChanged;

        protected void TransportManager_ConnectionError(object sender, EventArgs e)
        {
            OnNetworkAddressRemoved();
        }

        protected void OnRegStateChanged(RegistrationStateChangedArgs  args)
        {
            // The delegate is copied to a local first so that a handler unsubscribing between the
            // null check and the call cannot cause a null invocation.
            EventHandler<RegistrationStateChangedArgs> handler = RegStateChanged;
            if (handler != null) handler(this, args);
        }

        protected void OnNewRegister()
        {
            EventHandler handler = NewRegister;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        public override void Close()
        {
            if (TransportManager != null)
            {
                TransportManager.ConnectionError -= TransportManager_ConnectionError;
            }
        }

        public virtual void OnNetworkAddressRemoved()
        {
            // Returning when already in Error keeps repeated connection errors from raising
            // RegStateChanged again with Error as both the old and new state.
            if (State == RegState.Error)
            {
                return;
            }
            RegState oldState = State;
            RegState newState = RegState.Error;
            RegError reasonCode = RegError.ConnectionError;
            string reasonPhrase = "Connection lost";
            InstanceInfo.RegInfo.State = newState;
            InstanceInfo.RegInfo.ReasonPhrase = reasonPhrase;
            // No response status applies to a lost connection, so the status code is zeroed and
            // the cause is carried by RegError.ConnectionError and the phrase.
            InstanceInfo.RegInfo.StatusCode = 0;
            InstanceInfo.RegInfo.Error = reasonCode;
            RegistrationStateChangedArgs args = new RegistrationStateChangedArgs();
            args.SetState(newState);
            args.SetPrevState(oldState);
            args.SetError(reasonCode);
            args.SetReasonPhrase(reasonPhrase);
            OnRegStateChanged(args);
        }
    }
}
