/*
 * Rejects the original caller once the server call to the owner starts ringing. It cancels the
 * caller's request, answers its invite with BusyHere and a warning, hangs up the server call,
 * unsubscribes, and raises Completed. Every other call state is ignored.
 */
using System;

namespace Ozeki.VoIP
{
    internal class RejectCallHandler : ILicenseCallHandler
    {

        public event EventHandler<EventArgs> Completed;

        ISessionCall _caller;

        public RejectCallHandler(ICall call, ISessionCall caller)
        {
            call.CallStateChanged += Call_CallStateChanged;
            _caller = caller;
        }

        void Call_CallStateChanged(object sender, CallStateChangedArgs e)
        {
            if(e.State.IsRinging())
            {
                var call = sender as ICall;

                // The cancel goes out first, then the busy response to the invite, then the
                // hang-up of the server call.
                _caller.Cancel.SendCancel();

                var responseArgs = new InviteResponseArgs(call.Owner.ExtensionID, ResponseCodes.BusyHere);
                // The warning uses the code, agent and text exactly as given.
                responseArgs.Details.Warning = new WarningInfo(498, "belmetor", "Max call limit reached");

                _caller.Invite.SendResponse(responseArgs);

                call.HangUp();

                // Unsubscribing makes the rejection run once per handler, even if ringing is
                // reported again.
                call.CallStateChanged -= Call_CallStateChanged;
                OnCompleted();
            }
        }

        void OnCompleted()
        {
            var handler = Completed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }


    }
}
