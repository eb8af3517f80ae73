namespace Ozeki.VoIP
{
    /// <summary>
    /// Plain settings. The three timeouts default to zero and none is range-checked. Only
    /// CountRtcpAsActivity starts non-default.
    /// </summary>
    public sealed class MediaInactivityTimeoutConfig
    {
        /// <summary>
        /// Timeout before considering media dead
        /// </summary>
        public int AudioTimeoutSeconds { get; set; }

        /// <summary>
        /// Grace period when transitioning to OnHold (don't start timeout immediately)
        /// </summary>
        public int AudioOnHoldTimeoutSeconds { get; set; }

        /// <summary>
        /// Optional grace period after session establishment (0 = no grace)
        /// </summary>
        public int AudioStartupGraceSeconds { get; set; }

        /// <summary>
        /// Count RTCP packets as activity (helps on hold media)
        /// [Default: true]
        /// </summary>
        public bool CountRtcpAsActivity { get; set; } = true;
    }
}
