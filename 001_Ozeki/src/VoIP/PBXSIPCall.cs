/*
 * SIP call used by the PBX that also lets its owning extension be replaced after construction. One
 * constructor takes an existing dialog ID with INVITE headers, and the other takes a pending
 * dialog ID with dial info; both forward to SIPCall.
 */
using Ozeki.Common;

namespace Ozeki.VoIP
{
    /// <summary>
    /// The SIP call that provides access to SIP/IP-PBX specific functions.
    /// </summary>
    class PBXSIPCall : SIPCall, ISIPCallOwnerSetter
    {
        public PBXSIPCall(IPBXSIPClient owner, DialogID dialogID, SIPCallBasicInfo basicInfo, InviteHeaders incomingCallArgs, DependencyContainer dependencyContainer)
            : base(owner, dialogID, basicInfo, incomingCallArgs, dependencyContainer)
        {
        }
      
        public PBXSIPCall(IPBXSIPClient owner, PendingDialogID pDialogID, SIPCallBasicInfo basicInfo, DialInfo dialInfo, DependencyContainer dependencyContainer)
            : base(owner, pDialogID, basicInfo, dialInfo, dependencyContainer)
        {
        }

        /// <summary>
        /// Replaces the owner and always returns true.
        /// </summary>
        public bool SetOwner(ISIPExtension extension)
        {
            Owner = extension;
            return true;
        }

        public override string ToString()
        {
            return base.ToString();
        }
    }
}
