using System;
using System.Text.RegularExpressions;

namespace Ozeki.VoIP
{
    /// <summary>
    /// 
    /// </summary>
    public class NameAddress : ISIPMessagePart, ISIPCloneable<NameAddress>
    {
        /// <summary>
        /// 
        /// </summary>
        public string DisplayName { get; private set; }

        /// <summary>
        /// SIP/1.0-ban nem létezhet host nélküli Addr-Spec! 
        /// 
        /// UA-UA üzenetben viszont lehet host nélküli SIP URI!
        /// </summary>
        public AddrSpec AddrSpec { get; private set; }

        #region Constructor

        /// <summary>
        /// 
        /// </summary>
        /// <param name="dn"></param>
        /// <param name="addr"></param>
        public NameAddress(string dn, AddrSpec addr)
        {
            DisplayName = dn;
            AddrSpec = addr;
        }

        #endregion

        /// <summary>
        /// Lecseréli a DisplayName-et a nem biztonságos karaktereket tartalmazó részek escape-elt verziójával.
        /// </summary>
        public void EscapeDisplayName()
        {
            // Overwrites the stored name; calling it twice escapes the percent signs produced by
            // the first call.
            DisplayName = EscapeDisplayName(DisplayName);
        }

        /// <summary>
        /// Escape-eli a paraméterként kapott stringben található nem biztonságos karaktereket.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static string EscapeDisplayName(string name)
        {
            var ret = name;
            // A null name becomes an empty string, so the result is never null.
            if (ret == null)
            {
                ret = "";
            }

            // Matches a double quote or a backslash, the two characters that would break the
            // quoted display name, and percent-encodes each one.
            var reset = "[\"\\\\]";
            ret = Regex.Replace(ret, reset, s => Uri.EscapeDataString(s.Value));

            return ret;
        }

        /// <summary>
        /// Lecsereli a DisplayName-et, az escape-elt karaktereiket visszaalakítva.
        /// </summary>
        public void UnescapeDisplayName()
        {
            var disp = DisplayName;
            if (disp == null)
            {
                disp = "";
            }
            // Decodes every percent sequence, not only those made by the escape step, so a literal
            // percent in the name is changed too.
            disp = Uri.UnescapeDataString(disp);
            DisplayName = disp;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public string SIPStringPart()
        {
            // Null or empty names print as the bare angle-bracketed address, with no quotes.
            if (string.IsNullOrEmpty(DisplayName))
            {
                return "<" + AddrSpec.SIPStringPart() + ">";
            }
            // No space goes between the closing quote and the angle bracket.
            return "\"" + DisplayName + "\"<" + AddrSpec.SIPStringPart() + ">";
        }

        /// <summary>
        /// Rekurziv másoló.
        /// </summary>
        /// <returns></returns>
        public NameAddress SIPClone()
        {
            // Only the name is copied; the same AddrSpec instance is passed to the clone.
            return new NameAddress(DisplayName, AddrSpec);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            NameAddress na2 = obj as NameAddress;
            if (na2 == null)
            {
                return false;
            }

            // Two null display names count as equal; null against a value does not.
            if (DisplayName == null)
            {
                if (na2.DisplayName != null)
                {
                    return false;
                }
            }
            else if (!DisplayName.Equals(na2.DisplayName))
            {
                return false;
            }

            if (!AddrSpec.Equals(na2.AddrSpec))
            {
                return false;
            }

            return true;
        }
    }
}
