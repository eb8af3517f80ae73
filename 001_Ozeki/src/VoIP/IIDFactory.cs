/*
 * Generates the From tag, To tag, Call-ID and branch strings used in SIP requests.
 */
namespace Ozeki.VoIP
{
    public interface IIDFactory
    {
        string CreateFromTag();

        string CreateToTag();
        string CreateCallID();

        string CreateBranch();
    }
}
