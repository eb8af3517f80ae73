/*
 * Builds a Replaces header from the dialog ID, sending its local tag as from-tag and its remote
 * tag as to-tag.
 */
namespace Ozeki.VoIP {

    public static class ReplacesInfoEx {

        public static ReplacesHeader ToSIPHeader(this ReplacesInfo info) {
            return new ReplacesHeader(info.ReplaceDialogID.CallID, info.ReplaceDialogID.LocalTag, info.ReplaceDialogID.RemoteTag);
        }
    }
}
