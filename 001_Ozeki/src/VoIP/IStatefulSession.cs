namespace Ozeki.VoIP
{
    /// <summary>
    /// Represents the part of a call that is able to manage the state of the relationship between the caller and the callee.
    /// </summary>
    internal interface IStatefulSession
    {
        /// <summary>
        /// Starts a negotiation toward the target party.
        /// </summary>
        void RequestNegotiation(CallParty target);
        /// <summary>
        /// True while a signal negotiation is in progress.
        /// </summary>
        bool IsInSignalNegotiation();
        /// <summary>
        /// Decides whether a hold request is accepted.
        /// </summary>
        bool AcceptHoldRequest();
        /// <summary>
        /// Determines that the session is an internal call.
        /// </summary>
        bool IsInternal { get; }
    }
}
