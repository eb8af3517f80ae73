/*
 * Immutable holder for one received event package, exposed as EventArgs: event type, content type,
 * parameter list and body. The shorter constructor passes null parameters to the full one.
 */
using System;
using System.Collections.Generic;

namespace Ozeki.VoIP
{
    /// <summary>
    /// contains source data of one event package 
    /// </summary>
    public sealed class EventPackage : EventArgs
    {
        public string EventType { get; private set; }
        public IEnumerable<string> Parameters { get; private set; }
        public string ContentType { get; private set; }
        public string Body { get; private set; }

        /// <summary>
        /// Constructs <see cref="EventPackage"/>.
        /// </summary>
        public EventPackage(string eventType, string contentType, IEnumerable<string> parameters, string body)
        {
            EventType = eventType;
            ContentType = contentType;
            // Null parameters become an empty list, so Parameters is never null and callers can
            // enumerate it without a check.
            if (parameters != null)
                Parameters = parameters;
            else Parameters = new List<string>();
            Body = body;
        }

        /// <summary>
        /// Constructs <see cref="EventPackage"/> without parameters.
        /// </summary>
        public EventPackage(string eventType, string contentType, string body)
            : this(eventType, contentType, null, body)
        {
        }
    }
}
