/*
 * Wraps an ICE candidate line as an SDP attribute named "candidate", storing the value text
 * unchanged.
 */
namespace Ozeki.Media
{
    public class CandidateAttribute : SDPAttribute
    {
        public CandidateAttribute() : base()
        {
        }

        public CandidateAttribute(string val)
            : base(SDPAttributeType.Candidate, "candidate", val)
        {
        }
    }
}
