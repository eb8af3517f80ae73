namespace Ozeki.VoIP
{
    using Ozeki.Common;
    
    /// <summary>
    /// Sends a REFER for an attended transfer, naming an existing call as the target instead of a
    /// blind address.
    /// </summary>
    internal class AttendedTransferSenderTask : AbstractSIPTransferSenderTask
    {
        private IBaseSIPCall _target;

        public AttendedTransferSenderTask(IInternalSIPCall callProps, ISIPReferManager referManager, AttendedTransferArgs args)
            : base(callProps, referManager, args)
        {
            // Null when the target is missing or is not an IBaseSIPCall; StartTransfer then
            // returns false and the base finishes the task.
            _target = args.Target as IBaseSIPCall;
        }

        protected override bool StartTransfer()
        {
            if (_target == null)
                return false;

            SIPAddress referredBy = TransferArgs.ReferredBySIPAddress;
            // Without a full address only the user name is known, so it is paired with the address
            // of the local identity.
            if (referredBy == null)
                referredBy = new SIPAddress(TransferArgs.ReferredBy, Call.BasicInfo.Owner.InstanceInfo.Identity.Address);
            
            LogManager.LogWithCode(this.Logger, 70033,
                    string.Format("Sending REFER request (attended transfer). ReferredBy:{0}, Target:{1}",
                    referredBy, _target));
            // The blind target is null, so the REFER carries only the attended call.
            return SendRefer(referredBy, null, _target);
        }
    }
}
