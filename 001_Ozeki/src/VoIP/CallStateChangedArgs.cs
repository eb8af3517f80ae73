/*
 * Carries one call-state transition: the previous and new state, a status code, reason text and an
 * error, which defaults to NoError when not given.
 */
using System;

namespace Ozeki.VoIP
{
    public class CallStateChangedArgs : EventArgs
    {
        public int StatusCode {get; private set;}
        public CallState State {get; private set;}
        public CallState PrevState {get; private set;}
        public string Reason {get; private set;}
        public CallError Error {get; private set;}

        public CallStateChangedArgs(CallState prevState, CallState state, int statusCode, string reason, CallError error=CallError.NoError) 
        {
            StatusCode = statusCode;
            PrevState = prevState;
            State = state;
            Reason = reason;
            Error = error;
        }

        /// <summary>
        /// Only the new state's name is returned, so logged args leave out the previous state, the
        /// code and the reason.
        /// </summary>
        public override string ToString()
        {
            return State.ToString();
        }
    }
}
