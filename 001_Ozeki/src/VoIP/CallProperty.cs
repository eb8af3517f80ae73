namespace Ozeki.VoIP
{
    /// <summary>
    /// Dynamic property names for retrieving call context metadata.
    /// </summary>
    public enum CallProperty
    {
        /// <summary>
        /// Custom properties set by application code.
        /// No default values are set by SDK.
        /// </summary>
        CustomValue,

        /// <summary>
        /// Value type: string
        /// </summary>
        CallerID,

        /// <summary>
        /// Value type: string
        /// </summary>
        CallerDisplayName,

        /// <summary>
        /// Value type: string
        /// "192.168.30.185:5060"
        /// </summary>
        CallerHostPort,

        /// <summary>
        /// Value type: string
        /// "3000"
        /// </summary>
        CalledNumber,

        /// <summary>
        /// Value type: string
        /// </summary>
        CalledDisplayName,

        /// <summary>
        /// Value type: string
        /// "10.20.30.40:62000"
        /// </summary>
        CalledHostPort
    }
}
