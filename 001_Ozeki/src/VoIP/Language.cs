/*
 * Represents one language entry, a language range with optional accept parameters. The
 * single-argument constructor supplies an empty parameter array so that rendering, cloning and
 * comparison can always enumerate AcceptParam. Equality requires the same range and containment of
 * every parameter in the other entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki.VoIP
{
    /// <summary>
    /// 
    /// </summary>
    public class Language : ISIPMessagePart, ISIPCloneable<Language>
    {
        /// <summary>
        /// 
        /// </summary>
        public string LanguageRange { get; private set; }

        /// <summary>
        /// 
        /// </summary>
        public IEnumerable<GenericParam> AcceptParam { get; private set; }

        #region Constructor

        /// <summary>
        /// 
        /// </summary>
        /// <param name="lr"></param>
        public Language(string lr)
            : this(lr, new GenericParam[] { })
        {
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="lr"></param>
        /// <param name="ap"></param>
        public Language(string lr, IEnumerable<GenericParam> ap)
        {
            // AcceptParam is stored as given; a null here would make SIPStringPart, SIPClone and
            // Equals throw.
            LanguageRange = lr;
            AcceptParam = ap;
        }

        #endregion

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public string SIPStringPart()
        {
            // A space always follows the range, even when the parameter list is empty. The
            // parameters are joined with ";" by Util.InnerSepPrintList.
            return LanguageRange + " " + Util.InnerSepPrintList(AcceptParam.Cast<ISIPMessagePart>(), ";");
        }

        /// <summary>
        /// Rekurziv másoló.
        /// </summary>
        /// <returns></returns>
        public Language SIPClone()
        {
            return new Language(LanguageRange, SIPClonableUtils.SIPCloneEnum(AcceptParam));
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            Language l2 = obj as Language;
            if (l2 == null)
            {
                return false;
            }

            if (!LanguageRange.Equals(l2.LanguageRange))
            {
                return false;
            }

            // This is a one-way containment test that uses GenericParam.Equals through LINQ
            // Contains. Order is ignored, and extra parameters on l2 do not make the entries
            // unequal.
            foreach (GenericParam gp in AcceptParam)
            {
                if (!l2.AcceptParam.Contains(gp))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
