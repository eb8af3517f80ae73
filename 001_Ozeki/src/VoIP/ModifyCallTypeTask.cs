/*
 * Re-INVITE task that changes which media types the call uses. It runs only while the call is in a
 * call. It updates the network parameters from the other party's info and asks the media session
 * to change the local media. If the media session reports no change, the task finishes without
 * sending. Otherwise it logs the new types, joined with commas, and the base class sends the
 * re-INVITE.
 */
using Ozeki.Common;
using Ozeki.Media;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki.VoIP
{
    internal class ModifyCallTypeTask : LocalReInviteSenderTask
    {
        private IEnumerable<MediaType> mediaTypes;

        public ModifyCallTypeTask(IInternalLocalCall call, IByeManager byeManager, SessionInviteManager session, IEnumerable<MediaType> mediaTypes) : base(call, byeManager, session)
        {
            this.mediaTypes = mediaTypes;
        }

        protected override bool OnStart()
        {
            if (CallStateEx.IsInCall(Call.CallState) == false)
            {
                OnFinished();
                return false;
            }
            var newNetParams = UpdateNetworkParams(null, Call.OtherPartyInfo);
            var prot = GetMediaProtocol();
            bool modify = Call.MediaSession.LocalModify(newNetParams.Item1, mediaTypes, prot, newNetParams.Item2);
            // If LocalModify returns false, no re-INVITE is sent.
            if(!modify)
            {
                OnFinished();
                return false;
            }
            var ct = mediaTypes.Select(mType => mType.ToString()).ToArray();
            var ctStr = string.Join(",", ct);
            LogManager.LogWithCode(Call.Logger, 70015, ctStr);
            return base.OnStart();
        }
    }
}
