/*
 * Marker attribute whose only member sets its type to USE_CANDIDATE.
 */
namespace Ozeki.Network
{
    internal class UseCandidateAttribute : STUN_Attribute 
    {
        public UseCandidateAttribute()
        {
            Type = AttributeType.USE_CANDIDATE;
        }
    }
}
