/*
 * Registration manager for working without a registrar. Registering only renews the transport and
 * marks the state RegistrationSucceeded, and unregistering removes the transport and sets
 * NotRegistered. The registered flag is checked under Sync, so a call made while already in the
 * requested state does nothing and returns false. RegStateChanged is raised after the lock is
 * released.
 */
using Ozeki.Common;

namespace Ozeki.VoIP
{
    internal class NoRegisterManager : AbstractRegisterManager, IRegisterReceiver
    {
        private bool registered;

        public NoRegisterManager(SIPUAManagerBaseArgs args, ITransportManager transportManager) :
            base(args, transportManager)
        {
            // Starting from NotRegistered gives the first RegStateChanged a defined previous
            // state.
            State = RegState.NotRegistered;
        }

        public override bool SendRegisterRequest()
        {
            RegistrationStateChangedArgs args = new RegistrationStateChangedArgs();
            lock (Sync)
            {
                if (registered)
                {
                    return false;
                }
                // TransportManager is used without a null check, so this manager needs a non-null
                // transport.
                TransportManager.ReNew();
                args.SetState(RegState.RegistrationSucceeded);
                args.SetPrevState(State);
                State = RegState.RegistrationSucceeded;
                registered = true;
                // NewRegister fires while Sync is still held, while RegStateChanged fires after
                // the lock is released.
                OnNewRegister();
            }
            OnRegStateChanged(args);
            return true;
        }

        public override bool SendUnregisterRequest()
        {
            RegistrationStateChangedArgs args = new RegistrationStateChangedArgs();
            lock (Sync)
            {
                if (!registered)
                {
                    return false;
                }
                TransportManager.Remove();
                args.SetState(RegState.NotRegistered);
                args.SetPrevState(State);
                State = RegState.NotRegistered;
                registered = false;
            }
            OnRegStateChanged(args);
            return true;
        }

        /// <summary>
        /// Both IRegisterReceiver callbacks have empty bodies, so register responses and errors
        /// change nothing here.
        /// </summary>
        public void OnRegisterError(RegError error, string reason)
        {
        }

        public void OnRegisterResponseReceived(RegisterContext args)
        {
        }
    }
}
