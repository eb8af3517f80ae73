namespace Ozeki.VoIP
{
    using Ozeki.Common;

    /// <summary>
    /// Sends a REFER for a blind transfer to a SIP address. Before sending it fills in any missing
    /// address.
    /// </summary>
    internal class BlindTransferSenderTask : AbstractSIPTransferSenderTask
    {
        private BlindTransferArgs _args;

        public BlindTransferSenderTask(IInternalSIPCall callProps, ISIPReferManager referManager, BlindTransferArgs args)
            : base(callProps, referManager, args)
        {
            _args = args;
        }

        protected override bool StartTransfer()
        {
            SIPAddress localIdentity = Call.BasicInfo.Owner.InstanceInfo.Identity;
            SIPAddress referredBy = TransferArgs.ReferredBySIPAddress;
            if (referredBy == null)
            {
                // Only the user name is known here, so it is joined with the local identity's
                // address.
                referredBy = new SIPAddress(TransferArgs.ReferredBy, Call.BasicInfo.Owner.InstanceInfo.Identity.Address);
            }

            SIPAddress target = _args.TargetSIPAddress;
            if (target == null)
            {
                // A target given only as a dial string is treated as a user at the local
                // identity's address.
                target = new SIPAddress(_args.Target, localIdentity.Address);
            }

            LogManager.LogWithCode(this.Logger, 70033,
                string.Format("Sending REFER request (blind transfer). ReferredBy:{0}, Target:{1}",
                    referredBy, target));
            // The attended target is null, so the REFER carries only the blind address.
            return SendRefer(referredBy, target, null);
        }
    }
}
