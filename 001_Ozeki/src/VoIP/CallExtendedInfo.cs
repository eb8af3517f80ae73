/*
 * Holds optional SIP header values for a call and moves them between SIP messages and this object.
 * FromSIPMessage reads allowed methods, user agent, the first warning value, the last Diversion
 * header and the API headers from a message; AddToSIPMessage writes back only allowed methods, the
 * warning and the custom headers.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ozeki.VoIP
{
    public class CallOptionalHeaders
    {
        public IEnumerable<string> AllowedMethods { get; set; }

        public string UserAgent { get; set; }

        public WarningInfo Warning { get; set; }

        public RedirectionInfo RedirectionInfo { get; set; }

        public DiversionInfo DiversionInfo { get; set;}

        public IEnumerable<SIPHeader> OptionalHeaderValues { get; private set; }

        public List<SIPHeader> CustomHeaders { get; private set; }

        public CallOptionalHeaders()
        {
            AllowedMethods = new List<string>();
            OptionalHeaderValues = new List<SIPHeader>();
            CustomHeaders = new List<SIPHeader>();
        }

        internal static CallOptionalHeaders FromSIPMessage(SIPMessage msg)
        {
            var cEx = new CallOptionalHeaders();
            cEx.AllowedMethods = msg.GetAllowedMethods();
            cEx.UserAgent = msg.GetUserAgent();

            var warning = msg.GetHeader(HeaderType.Warning) as Warning;
            if (warning != null)
            {
                // Only the first value of a Warning header is kept; further values are dropped.
                var val = warning.WarningValue.FirstOrDefault();
                if (val != null)
                {
                    cEx.Warning= new WarningInfo(val.Code, val.Agent, val.Text);
                }
            }

            var diversionList = msg.GetHeaders<Diversion>();

            if (diversionList.Count > 0)
            {
                // With several Diversion headers the last one in the list is the one converted.
                var diversion = diversionList[diversionList.Count - 1];
                cEx.DiversionInfo = new DiversionInfo(diversion.NameAddress.ToSIPAddress())
                {
                    Reason = diversion.Reason,
                    Counter = diversion.Counter,
                    Limit = diversion.Limit,
                    Privacy = diversion.Privacy,
                    Screen = diversion.Screen,
                    Extensions = diversion.Extensions.Select(e => e.SIPStringPart()).ToArray(),
                };
                
            }

            // Replaces the empty list set by the constructor; CustomHeaders stays empty for a
            // parsed message.
            cEx.OptionalHeaderValues = msg.GetAPIHeaders();
            return cEx;
        }
    }

    public static class CallExtendedInfoEx
    {
        public static void AddToSIPMessage(this CallOptionalHeaders info, SIPMessage msg)
        {
            // An empty method list adds no Allow header at all rather than an empty one.
            if (info.AllowedMethods.Any())
            {
                msg.AddHeader(new Allow(info.AllowedMethods));
            }

            if (info.Warning != null)
            {
                var warningVal = new WarningValue(info.Warning.Code, info.Warning.Agent, info.Warning.Text);
                var warning = new Warning(new List<WarningValue> { warningVal });
                msg.AddHeader(warning);
            }

            // UserAgent, RedirectionInfo, DiversionInfo and OptionalHeaderValues are not written
            // here; custom headers are added in list order.
            foreach (var hVal in info.CustomHeaders)
            {
                var h = hVal.ToSIPHeader();
                msg.AddHeader(h);
            }

        }
    }

}
