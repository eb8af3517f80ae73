using System;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Parameter of DialogTerminated event.
    /// </summary>
    public class DialogTerminatedArgs : EventArgs
    {
        /// <summary>
        /// The terminated dialog
        /// </summary>
        public ISIPDialog Dialog { get; private set; }
        /// <summary>
        /// The reason of termination
        /// </summary>
        public DialogTerminationReason TerminationReason { get; private set; }
        /// <summary>
        /// DialogTerminatedArgs constructor
        /// </summary>
        /// <param name="dialog"></param>
        /// <param name="reason"></param>
        public DialogTerminatedArgs(ISIPDialog dialog, DialogTerminationReason reason)
        {
            // These args only carry values; the event raiser decides what they hold.
            Dialog = dialog;
            TerminationReason = reason;
        }
    }
}
