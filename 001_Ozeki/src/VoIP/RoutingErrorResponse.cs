/*
 * SIP status code and reason phrase returned when routing fails, convertible to
 * InviteResponseArgs.
 */
namespace Ozeki.VoIP
{
    public class RoutingErrorResponse
    {
        public int StatusCode { get; private set; } 
        public string ReasonPhrase { get; private set; }
               
        /// <summary>
        /// The enum's numeric value becomes the status code, with no reason phrase.
        /// </summary>
        public RoutingErrorResponse(ResponseCodes code)
            :this((int)code)
        { 
        }

        public RoutingErrorResponse(int statusCode, string reasonPhrase = null)
        {
            // Zero is replaced by 486 with "Busy Here", overriding any phrase passed in. Other
            // codes keep the given phrase, which may be null.
            if (statusCode == 0)
            {
                statusCode = 486;
                reasonPhrase = "Busy Here";
            }
            StatusCode = statusCode;
            ReasonPhrase = reasonPhrase;
        }

        public InviteResponseArgs ToInviteResponseArgs ()
        {
            return new InviteResponseArgs (StatusCode) { ReasonPhrase = ReasonPhrase };
        }

        public override bool Equals(object obj)
        {
            RoutingErrorResponse other = obj as RoutingErrorResponse;
            if (other == null)
            {
                return false;
            }

            if (this.StatusCode != other.StatusCode)
            {
                return false;
            }

            // Reason phrases compare ordinally, so null and an empty string count as different.
            if (this.ReasonPhrase != other.ReasonPhrase)
            {
                return false;
            }

            return true;
        }
    }
}
