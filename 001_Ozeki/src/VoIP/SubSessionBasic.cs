/*
 * Declares the stateful-session contract, with a readable state, a change event, and set and
 * update methods, and the internal P2P event states from Initial through ThirdPartyUnhold.
 */
using System;
using Ozeki.Common;
using Ozeki.Media;

namespace Ozeki.VoIP
{
    public interface IStatefulSession
    {
        SessionState SessionState { get; }
        event EventHandler<SessionStateChangeEventArgs> SessionStateChanged;

        /// <summary>
        /// When omitted, statusCode is 0 and reasonPhrase is null.
        /// </summary>
        void SetSessionState(SessionState sessionState, int statusCode = 0, string reasonPhrase = null);
        void UpdateSessionState(SessionState sessionState);
    }

    internal enum P2PEventStates
    {
        Initial,
        Setup,
        TransferSetup,
        InCall,
        Transfer,
        PBXReInvite,
        ThirdPartyHold,
        ThirdPartyUnhold
    }
}
