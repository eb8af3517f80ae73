/*
 * Data for a SIP Warning header: code, agent and text. ToSIPHeader turns them into a Warning
 * header holding one value.
 */
using System.Collections.Generic;

namespace Ozeki.VoIP
{
    public class WarningInfo : IResponseSIPHeader
    {
        public int Code { get; private set; }
        public string Agent { get; private set; }
        public string Text { get; private set; }

        public WarningInfo(int code, string agent, string text)
        {
            Code = code;
            Agent = agent;
            Text = text;
        }

        public Header ToSIPHeader()
        {
            return new Warning(new List<WarningValue>{
                new WarningValue(Code, Agent, Text)
            });
        }
    }
}
