namespace Ozeki.Network
{
    internal enum CandidatePairState
    {
        /// <summary>
        /// Initial state - check hasn't been performed
        /// </summary>
        Waiting     = 0,

        /// <summary>
        /// STUN Connectivity check request sent
        /// </summary>
        In_Progress,

        /// <summary>
        /// Connectivity check request transaction completed successfully
        /// </summary>
        Succeeded,

        /// <summary>
        /// Connectivity check request was not responded
        /// </summary>
        Failed,
        /// <summary>
        /// Frozen is 4, after Failed. The default value is Waiting, not Frozen.
        /// </summary>
        Frozen
    }
}
