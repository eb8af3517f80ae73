namespace Ozeki.VoIP
{
    /// <summary>
    /// Container for UAC call tasks.
    /// </summary>
    public class SIPCallRequestTaskContainer : CallRequestTaskContainer
    {
        /// <summary>
        /// Replaces oldRequest with replaced request in the container. oldRequest will be removed from it.
        /// </summary>
        /// <param name="oldRequest">Request to replace</param>
        /// <param name="replaced">Replacing request</param>
        public virtual void Replace(Request oldRequest, Request replaced)
        {
            // Re-keys an INVITE task when its request is resent with a new CSeq; method and
            // Call-ID stay those of the old request.
            var oldMethod = oldRequest.RequestLine.Method.Token;
            var oldCallID = oldRequest.CallID.Value;
            var oldCseq = oldRequest.CSeq.Value;
            var cseq = replaced.CSeq.Value;

            // create id for search
            var oldID = new CallRequestTaskID(oldMethod, oldCseq, oldCallID, true);
            // get the task
            var task = GetRequest(oldID);
            if (task == null)
                return;

            // create new id
            var newID = new CallRequestTaskID(oldMethod, cseq, oldCallID, true);
            // add the task for the new id
            Add(newID, task);


            // Only invite senders carry the request itself; other task types just get the extra
            // key.
            var invite = task as InviteSenderTask;
            
            if (invite == null)
                return;

            invite.Invite = replaced;
        }
    }
}
