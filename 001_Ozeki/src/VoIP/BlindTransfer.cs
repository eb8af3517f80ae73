/*
 * Records a blind transfer: the base class keeps the transferor, transferee and session, and
 * Target holds only the arguments for the destination, not a call.
 */
namespace Ozeki.VoIP
{
    internal class BlindTransfer : Transfer
    {
        public BlindTransferArgs Target { get; private set; }
        public override TransferType TransferType { get { return TransferType.BlindTransfer; } }

        public BlindTransfer(ISessionCall transferor, ISessionCall transferee, BlindTransferArgs target, IUpperSession session)
            : base(transferor, transferee, session)
        {
            Target = target;
        }
    }
}
