/*
 * Media a call carries: audio only, video only, or both.
 */
namespace Ozeki.VoIP
{
    public enum CallType
    {
        Audio,
        Video,
        AudioVideo
    }
}
