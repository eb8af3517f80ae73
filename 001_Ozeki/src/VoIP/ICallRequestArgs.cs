/*
 * Identifies an incoming call request by its CSeq, call ID and method name.
 */
namespace Ozeki.VoIP
{
    public interface ICallRequestArgs
    {
        int CSeq { get; }

        string CallID { get; }

        string Method { get; }
    }
}
