namespace Ozeki.VoIP
{
    using System;

    /// <summary>
    /// Contains instant message-related event and methods.
    /// </summary>
    public interface IInstantMessageManager
    {
        /// <summary>
        /// Occurs when the outband response of an instant message is received.
        /// </summary>
        event EventHandler<SIPInstantMessageResult> ResponseReceived;
        
        /// <summary>
        /// Occurs when an outband instant message is received.
        /// </summary>
        event EventHandler<InstantMessage> MessageReceived;

        /// <summary>
        /// Sends an outband instant message.
        /// </summary>
        /// <param name="message">The message content. </param>
        /// <returns>True if the method executes successfully, otherwise false.</returns>
        bool SendMessage(InstantMessage message);

        /// <summary>
        /// Sends a direct instant message.
        /// </summary>
        bool SendDirectIPMessage(InstantMessage message, string remoteEndPoint);
    }

    /// <summary>
    /// Out-of-dialog and in-dialog variants; the in-dialog one takes a raw body and content type.
    /// </summary>
    public interface IInstantMessageSenderUA
    {
        bool SendInstantMessage(IUserAgentInstance uaInstance, InstantMessage message, Ozeki.Network.TransportInfo transportInfo);

        bool SendInstantMessage(IUserAgentInstance uaInstance, DialogID dialogId, Ozeki.Network.TransportInfo networkInfo, string content, string contentType);
    }
    
}
