/*
 * Stores SIP dialogs and raises events when one is added or terminated. Dialogs can be looked up
 * by confirmed dialog ID, by pending dialog ID, or from a SIP message.
 */
namespace Ozeki.VoIP
{
    using System;
    using Ozeki.Common;

    public interface IDialogContainer
    {
        event EventHandler<GenericEventArgs<ISIPDialog>> DialogAdded;

        event EventHandler<DialogTerminatedArgs> DialogTerminated;

        int Count { get;}

        bool TryAdd(ISIPDialog dialog);

        bool TryRemoveDialog(DialogID dialogID);

        bool Contains(DialogID dialogID);

        ISIPDialog TryGetDialog(DialogID dialogID);

        ISIPDialog TryGetDialog(PendingDialogID pDialogID);

        ISIPDialog TryGetDialog(SIPMessage msg);

        void Clear();
    }
    
}
