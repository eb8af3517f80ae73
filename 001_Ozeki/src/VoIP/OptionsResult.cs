/*
 * Holds what an OPTIONS answer says about a peer: status, allowed methods, accepted types and
 * languages, supported option tags, its User-Agent string and whether it answered.
 * OptionsResultEx.CreateFromSIPMessage fills it from a received message and marks it alive. An
 * instance made with the plain constructor stays not alive; OptionsUAC reports one of these when
 * an OPTIONS transaction fails.
 */
namespace Ozeki.VoIP
{
    using System.Collections.Generic;

    public class OptionsResult : SIPResponseArgs
    {
        public IEnumerable<string> AllowedMethods
        {
            get;
            internal set;
        }

        public IEnumerable<string> Accept
        {
            get;
            internal set;
        }

        public IEnumerable<string> AcceptLanguages
        {
            get;
            internal set;
        }

        public IEnumerable<string> Supported
        {
            get;
            internal set;
        }

        public string UserAgent
        {
            get;
            internal set;
        }

        /// <summary>
        /// Determines if UAS is alive, or not.
        /// </summary>
        public bool IsAlive
        {
            get;
            internal set;
        }

        /// <summary>
        /// The lists start empty rather than null, so callers can enumerate them when the matching
        /// header is absent.
        /// </summary>
        public OptionsResult()
        {
            AllowedMethods = new List<string>();
            Accept = new List<string>();
            AcceptLanguages = new List<string>();
            Supported = new List<string>();
        }
    }

    public static class OptionsResultEx
    {
        public static OptionsResult CreateFromSIPMessage(SIPMessage msg)
        {
            OptionsResult result = new OptionsResult();
            // Any message counts as the peer being alive, whatever its status code, including 4xx
            // or 5xx.
            result.IsAlive = true;

            // StatusCode is set only when the message is a Response; for a Request it keeps its
            // default.
            Response resp = msg as Response;
            if (resp != null)
            {
                result.StatusCode = resp.StatusLine.StatusCode;
            }

            Allow allow = msg.GetHeader(HeaderType.Allow) as Allow;
            if (allow != null)
            {
                List<string> Methods = new List<string>();

                // The method tokens are kept in the order the Allow header lists them.
                foreach (Method met in allow.Method)
                {
                    Methods.Add(met.Token);
                }

                result.AllowedMethods = Methods;
            }

            Accept acc = msg.GetHeader(HeaderType.Accept) as Accept;
            if (acc != null)
            {
                List<string> acceptList = new List<string>();

                foreach (AcceptRange acceptRange in acc.AcceptRange)
                {
                    // Each range becomes "type/subtype", so parts "application" and "sdp" give
                    // "application/sdp".
                    acceptList.Add(string.Format("{0}/{1}", acceptRange.MediaRangeOne,
                        acceptRange.MediaRangeTwo));
                }

                result.Accept = acceptList;
            }

            AcceptLanguage accLang = msg.GetHeader(HeaderType.AcceptLanguage) as AcceptLanguage;
            if (accLang != null)
            {
                List<string> acceptLang = new List<string>();

                foreach (Language lang in accLang.Language)
                {
                    acceptLang.Add(lang.LanguageRange);
                }

                result.AcceptLanguages = acceptLang;
            }

            Supported sup = msg.GetHeader(HeaderType.Supported) as Supported;
            if (sup != null)
            {
                // The header's own OptionTag collection is assigned directly, not copied into a
                // new list.
                result.Supported = sup.OptionTag;
            }

            UserAgentHeader userAgent = msg.GetHeader(HeaderType.UserAgent) as UserAgentHeader;

            // Without a User-Agent header the property stays null.
            if (userAgent != null)
            {
                result.UserAgent = userAgent.Value;
            }


            return result;
        }
    }


}
