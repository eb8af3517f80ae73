/*
 * Represents one Warning header value, made of a numeric code, an agent string and a text. It
 * renders them in the code-agent-quoted-text form, clones all three fields and compares them field
 * by field. Values are stored unchecked, and null Agent or Text would make Equals throw.
 */
using System;

namespace Ozeki.VoIP
{
    /// <summary>
    /// 
    /// </summary>
    public class WarningValue : ISIPMessagePart, ISIPCloneable<WarningValue>
    {
        /// <summary>
        /// 
        /// </summary>
        public int Code { get; private set; }

        /// <summary>
        /// 
        /// </summary>
        public string Agent { get; private set; }

        /// <summary>
        /// 
        /// </summary>
        public string Text { get; private set; }

        #region Constructor

        /// <summary>
        /// 
        /// </summary>
        /// <param name="code"></param>
        /// <param name="agent"></param>
        /// <param name="text"></param>
        public WarningValue(int code, string agent, string text)
        {
            Code = code;
            Agent = agent;
            Text = text;
        }

        #endregion

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public string SIPStringPart()
        {
            // The text is wrapped in double quotes as-is; for example, code 399, agent "host" and
            // text "x" render as 399 host "x".
            return string.Format("{0} {1} \"{2}\"", Code, Agent, Text);
        }

        /// <summary>
        /// Rekurziv másoló.
        /// </summary>
        /// <returns></returns>
        public WarningValue SIPClone()
        {
            // Agent and Text are strings, so the clone shares them by reference and only the
            // WarningValue object itself is new.
            return new WarningValue(Code, Agent, Text);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            WarningValue w2 = obj as WarningValue;
            if (w2 == null)
            {
                return false;
            }

            // Code, agent and text must all match, with ordinal, case-sensitive string comparison.
            if (!Code.Equals(w2.Code))
            {
                return false;
            }

            if (!Agent.Equals(w2.Agent))
            {
                return false;
            }

            if (!Text.Equals(w2.Text))
            {
                return false;
            }

            return true;
        }
    }
}
