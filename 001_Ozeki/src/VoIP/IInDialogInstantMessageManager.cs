namespace Ozeki.VoIP
{
    using System;

    /// <summary>
    /// Datermines the interface of the object that can manage the inband instant messages.
    /// </summary>
    public interface IInDialogInstantMessageManager
    {
        /// <summary>
        /// Occurs when a response is received after sending instant message.
        /// </summary>
        event EventHandler<SIPInstantMessageResult> ResponseReceived;

        /// <summary>
        /// Occurs when an instant message is received within the dialog.
        /// </summary>
        event EventHandler<InstantMessage> MessageReceived;

        /// <summary>
        /// Sends an outband instant message.
        /// </summary>
        /// <param name="message">The message that is sent in the content field of the instant message. </param>
        /// <returns>True if the expression completed successfully, otherwise false.</returns>
        bool SendMessage(InstantMessage message);
    }
}
