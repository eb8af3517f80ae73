using System;

namespace Ozeki.VoIP
{
    /// <summary>
    /// A class with comon details of the annoucenements sent by the SDK regarding the Ademco Contact ID sending process.
    /// </summary>
    public class ContactIDSendEventArgs :EventArgs
    {
        /// <summary>
        /// The number of resending operations in case of missing ACK.
        /// </summary>
        public int ResendCounter { get; private set; }

        /// <summary>
        /// The Contact alarm sent to the remote side.
        /// </summary>
        public ContactIdAlarm Message { get; private set; }

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="resendCount">The number of resending operations in case of missing ACK.</param>
        /// <param name="message">The Contact alarm sent to the remote side.</param>
        public ContactIDSendEventArgs(int resendCount, ContactIdAlarm message)
        {
            // The count is stored as given, with no check on its range.
            ResendCounter = resendCount;
            Message = message;
        }
    }
}
