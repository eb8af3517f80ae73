/*
 * Identifies a call response by CSeq and call ID, the same two values that ICallRequestArgs
 * carries.
 */
namespace Ozeki.VoIP
{
    public interface ICallResponse
    {
        int CSeq { get; }

        string CallID { get; }
    }
}
