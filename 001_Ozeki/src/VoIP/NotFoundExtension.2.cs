/*
 * Placeholder extension that carries only an ID, reports its type as SIP, and discards every
 * message passed to OnMessageReceived.
 */
using System;

namespace Ozeki.VoIP
{
    internal class NotFoundExtension : IExtensionBase
    {
        public NotFoundExtension(string extensionID)
        {
            this.ExtensionID = extensionID;
        }
        public string ExtensionID
        {
            get;
            private set;
        }

        public string Type
        {
            get { return "SIP"; }
        }

        public void OnMessageReceived(Message message)
        {

        }
    }
}
