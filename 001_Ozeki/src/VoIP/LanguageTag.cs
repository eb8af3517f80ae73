/*
 * Represents a language tag as a primary tag plus a sequence of subtags. SubTag may be null for
 * rendering, in which case only the primary tag is written. Cloning copies the subtag strings into
 * a new array, and equality checks the primary tag and subtag containment.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki.VoIP
{
    /// <summary>
    /// 
    /// </summary>
    internal class LanguageTag : ISIPMessagePart, ISIPCloneable<LanguageTag>
    {
        public string PrimaryTag { get; private set; }

        public IEnumerable<string> SubTag { get; private set; }

        #region Constructor

        /// <summary>
        /// 
        /// </summary>
        /// <param name="pt"></param>
        /// <param name="subTag"></param>
        public LanguageTag(string pt, IEnumerable<string> subTag)
        {
            PrimaryTag = pt;
            SubTag = subTag;
        }

        #endregion

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public string SIPStringPart()
        {
            // A null SubTag list means there is no subtag part, so only the primary tag is
            // returned.
            if (SubTag == null)
            {
                return PrimaryTag;
            }

            // The subtags are appended with '-' as separator through Util.FirstSepPrintList.
            return PrimaryTag + Util.FirstSepPrintList(SubTag.Cast<object>(), '-');
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public LanguageTag SIPClone()
        {
            // Unlike SIPStringPart, this path needs SubTag to be non-null, because Count() and the
            // loop enumerate it.
            string[] sts = new string[SubTag.Count()];
            var i = 0;
            foreach (string st in SubTag)
            {
                sts[i++] = st;
            }

            return new LanguageTag(PrimaryTag, sts);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            LanguageTag l2 = obj as LanguageTag;
            if (l2 == null)
            {
                return false;
            }

            if (!PrimaryTag.Equals(l2.PrimaryTag))
            {
                return false;
            }

            // Each subtag of this tag must appear somewhere in l2.SubTag. Order is not compared,
            // and additional subtags in l2 are allowed.
            foreach (string st in SubTag)
            {
                if (!l2.SubTag.Contains(st))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
