using Ozeki.Media;
using System;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Placeholder for an extension ID that has no match. It reports type "SIP" and ignores every
    /// message.
    /// </summary>
    class NotFoundExtension : IExtensionBase
    {
        public NotFoundExtension(string extensionID)
        {
            ExtensionID = extensionID;
        }

        public string ExtensionID { get; private set; }

        public string Type { get { return "SIP"; } }

        public void OnMessageReceived(Message message)
        {
            //do nothing here
        }
    }
}
