/*
 * Event arguments for an incoming subscription notification: raw content type and body, event type
 * and parameters, plus parsed forms. ToSIPEventNotificationArgs fills MessageSummary only for
 * simple-message-summary bodies and DialogEventInfo only for dialog-info+xml bodies; otherwise
 * they stay null.
 */
using System;
using System.Collections.Generic;

namespace Ozeki.VoIP
{
    /// <summary>
    /// contains notification data for subscription event notification
    /// </summary>
    public class SIPEventNotificationArgs : EventArgs
    {
        public string Body { get; internal set; }

        public string EventType { get; internal set; }

        public IEnumerable<string> Parameters { get; internal set; }

        public string ContentType { get; internal set; }

        public MessageSummary MessageSummary { get; internal set; }

        public DialogEventInfo DialogEventInfo { get; internal set; }

        public SIPEventNotificationArgs(string contentType, string body)
        {
            ContentType = contentType;
            Body = body;
        }
    }
}
