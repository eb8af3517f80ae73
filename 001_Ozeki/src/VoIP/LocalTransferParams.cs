/*
 * Per-call transfer flags. The attended transfer sender checks Transferring before it sends its
 * REFER.
 */
namespace Ozeki.VoIP
{
    public class LocalTransferParams
    {
        public CallState StateBeforeTransfer { get; set; }

        public bool Transferring { get; set; }

        public bool InternalHold { get; set; }
    }
}
