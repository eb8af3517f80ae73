/*
 * Contract for one call leg in a session. Beyond the base call contracts it exposes a state
 * manager, one manager each for INVITE, BYE, CANCEL, INFO, REFER and in-dialog MESSAGE, the media
 * description and an internal state-change event; Start reports a bool.
 */
using System;
using Ozeki.Media;
using Ozeki.Common;

namespace Ozeki.VoIP
{
    public interface ISessionCall : IBaseCall, IOzBaseCall
    {
        string CallerIDAsCaller { get; }
        CallStateManager CallStateManager { get; }
        IInviteManager Invite { get; }
        IByeManager Bye { get; }
        ICancelManager Cancel { get; }
        IInfoManager Info { get; }
        IReferManager Transfer { get; }
        IInDialogInstantMessageManager Message { get; }
        MediaDescription MediaDescription { get; }
        event EventHandler<CallStateChangedArgs> InternalCallStateChanged;
        bool Start();

        UserSIPInfo GetSIPInfo();
    }
}
