/*
 * Wraps the dialog ID that an incoming Replaces header names.
 */
namespace Ozeki.VoIP {

    public class ReplacesInfo {
        public DialogID ReplaceDialogID { get; private set; }

        public ReplacesInfo(DialogID dialogID) {
            ReplaceDialogID = dialogID;
        }
    }
}
