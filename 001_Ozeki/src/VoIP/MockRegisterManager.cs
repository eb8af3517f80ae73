/*
 * Registration manager that uses no network: it passes a null transport to the base, and each send
 * immediately walks the state through its requested and final states, raising RegStateChanged at
 * each step.
 */
namespace Ozeki.VoIP
{
    internal class MockRegisterManager : AbstractRegisterManager
    {
        public MockRegisterManager(SIPUAManagerBaseArgs args) : base(args, null)
        {

        }

        public override bool SendRegisterRequest()
        {
            // Expires and the instance id are fixed values written into the shared RegInfo before
            // the success event, so handlers already see them.
            InstanceInfo.RegInfo.Expires = 100;
            InstanceInfo.RegInfo.RegisterInstanceID = "rinstance2";
            ChangeState(RegState.RegistrationRequested);
            ChangeState(RegState.RegistrationSucceeded);
            return true;
        }

        public override bool SendUnregisterRequest()
        {
            ChangeState(RegState.UnregRequested);
            ChangeState(RegState.NotRegistered);
            return true;
        }

        /// <summary>
        /// Only the state and previous state are set on the event args; no error or reason phrase
        /// is included.
        /// </summary>
        private void ChangeState(RegState state)
        {
            RegState prevState = State;
            State = state;
            RegistrationStateChangedArgs args = new RegistrationStateChangedArgs();
            args.SetState(state);
            args.SetPrevState(prevState);
            OnRegStateChanged(args);
        }
    }
}
