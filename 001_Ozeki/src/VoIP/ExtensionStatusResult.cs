/*
 * Outcome of an extension status check, made of a status, a reason phrase and a SIP error code.
 */
namespace Ozeki.VoIP
{
    public class ExtensionStatusResult
    {
        public ExtensionStatus Status { get; set; }
        public string ReasonPhrase { get; set; }
        public int ErrorCode { get; set; }

        public ExtensionStatusResult()
        {
            Status = ExtensionStatus.Available;
        }

        /// <summary>
        /// Busy maps to 486 and NotFound to 404. Every other status leaves ErrorCode at 0.
        /// </summary>
        public ExtensionStatusResult(ExtensionStatus status)
        {
            this.Status = status; 
            if (status == ExtensionStatus.Busy)
            {
                ErrorCode = 486;
            }
            else if (status == ExtensionStatus.NotFound)
            {
                ErrorCode = 404;
            }
        }
    }
}
