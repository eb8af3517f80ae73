/*
 * Converts an EventPackage into the public SIPEventNotificationArgs by copying its fields. For the
 * two body types it recognises, it also attaches a parsed message summary or dialog-info object.
 */
namespace Ozeki.VoIP
{
    public static class InternalSIPEventNotificationArgsEx
    {
        public static SIPEventNotificationArgs ToSIPEventNotificationArgs(this EventPackage eventPackage)
        {
            SIPEventNotificationArgs args = new SIPEventNotificationArgs(eventPackage.ContentType, eventPackage.Body);
            args.EventType = eventPackage.EventType;
            args.Parameters = eventPackage.Parameters;   //if the event template packge doesn't contain parameters, it returns an empty list

            // Any parse exception is swallowed, so a malformed body still yields args that hold
            // the raw body, with the parsed property left unset.
            try
            {
                // Matching is exact and case-sensitive against the whole ContentType string, so a
                // content type carrying extra parameters gets no parsed form.
                switch (eventPackage.ContentType)
                {
                    case "application/simple-message-summary":
                        var msgParser = new MessageSummaryParser();
                        args.MessageSummary = msgParser.Parse(args.Body);
                        break;
                    case "application/dialog-info+xml":
                        args.DialogEventInfo = DialogEventParser.TryParse(args.Body);
                        break;
                    default: break;
                }
            }
            catch { }
            return args;
        }
    }
}
