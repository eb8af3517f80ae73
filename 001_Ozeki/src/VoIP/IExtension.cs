/*
 * An extension has an ID and a type and can receive messages. The IExtension form is also notified
 * of incoming calls along with their parameters.
 */
namespace Ozeki.VoIP
{
    using System;

    public interface IExtension : IExtensionBase
    {
        void OnCalled(IPBXCall call, IncomingCallParams callParams);
    }

    public interface IExtensionBase
    {
        string ExtensionID { get; }

        string Type { get; }
        
        void OnMessageReceived(Message message);
    }
}
