namespace Ozeki.VoIP
{
    /// <summary>
    /// Limits granted by a licence.
    /// </summary>
    public class LicenseLegitimacy
    {
        /// <summary>
        /// Calls that may run at the same time; -1 means no limit.
        /// </summary>
        public int MaxConcurrentCall { get; private set; }

        public LicenseLegitimacy(int maxConcurrentCall)
        {
            MaxConcurrentCall = maxConcurrentCall;
        }
    }
}
