/*
 * Models a SIP From header whose address is held either as a NameAddress or as a bare AddrSpec,
 * followed by a list of generic parameters. Each public constructor stores one address form and
 * then scans the parameters to cache the first FromParam as the tag, so TagParam reflects the list
 * the header was built from. The internal copy constructor clones the address and parameters while
 * putting a new tag value in place of existing tag parameters. SIPStringPart prints the address
 * form that is set, followed by the parameters, and Equals compares the address forms, the
 * parameter lists and the tag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ozeki.VoIP
{
    /// <summary>
    /// &quot;From&quot; HCOLON from-spec
    /// </summary>
    public sealed class From : Header, IValidation, ISIPCloneable<From>
    {
        /// <summary>
        /// 
        /// </summary>
        public NameAddress NameAddress { get; private set; }

        /// <summary>
        /// DisplayName property of NameAddress.
        /// </summary>
        public string DisplayName
        {
            get
            {
                // Yields null when the header was built from a bare AddrSpec, since only the
                // NameAddress form carries a display name.
                return NameAddress != null ? NameAddress.DisplayName : null;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public AddrSpec AddrSpec { get; private set; }

        /// <summary>
        /// username field of Addr-Spec
        /// </summary>
        public string Username
        {
            get
            {
                // UsernameAndHostname, AddrSpecType and Address make the same NameAddress-first
                // choice, so all four read from whichever address form the constructor stored.
                return NameAddress != null ? NameAddress.AddrSpec.Username : AddrSpec.Username;
            }
        }

        /// <summary>
        /// username@host
        /// </summary>
        public string UsernameAndHostname
        {
            get
            {
                return NameAddress != null ? NameAddress.AddrSpec.GetUserHost() : AddrSpec.GetUserHost();
            }
        }

        /// <summary>
        /// Addr-Spec type of the From message file.
        /// </summary>
        public AddrSpecType AddrSpecType
        {
            get
            {
                return NameAddress != null ? NameAddress.AddrSpec.Type : AddrSpec.Type;
            }
        }

        #region IValidation members

        /// <summary>
        /// Need to put these in header definition, to manage CloneableShallow(Deep) events.
        /// </summary>
        bool IValidation.IsValid
        {
            get
            {
                // Valid only when exactly one address form is set; a header with both null or both
                // set fails.
                return NameAddress == null ^ AddrSpec == null; // XOR
            }
        }

        #endregion

        /// <summary>
        /// 
        /// </summary>
        public override HeaderType HeaderType
        {
            get { return HeaderType.From; }
        }

        /// <summary>
        /// 
        /// </summary>
        public IEnumerable<GenericParam> FromParam { get; private set; }

        /// <summary>
        /// Parameteres of header.
        /// </summary>
        public IEnumerable<GenericParam> Parameters
        {
            get { return FromParam; }
        }

        /// <summary>
        /// tag param
        /// </summary>
        public FromParam TagParam
        {
            get { return TagParamValue; }
        }

        /// <summary>
        /// Points at an element of FromParam rather than a separate object, so the cached tag is
        /// also the one SIPStringPart prints with the parameters.
        /// </summary>
        private FromParam TagParamValue;

        /// <summary>
        /// NameAddress or AddrSpec.
        /// </summary>
        public AddrSpec Address
        {
            get
            {
                return NameAddress != null ? NameAddress.AddrSpec : AddrSpec;
            }
        }

        #region Constructor

        /// <summary>
        /// 
        /// </summary>
        /// <param name="nameAddress"></param>
        /// <param name="fromParam"></param>
        public From(NameAddress nameAddress, IEnumerable<GenericParam> fromParam)
        {
            NameAddress = nameAddress;
            FromParam = fromParam;
            // Must run after FromParam is assigned, because it scans that list.
            FindTagParam();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="addrSpec"></param>
        /// <param name="fromParam"></param>
        public From(AddrSpec addrSpec, IEnumerable<GenericParam> fromParam)
        {
            AddrSpec = addrSpec;
            FromParam = fromParam;
            FindTagParam();
        }

        /// <summary>
        /// Copies another header with a new tag value; if the source has no FromParam in its
        /// parameters, no tag is added and the tag argument goes unused.
        /// </summary>
        internal From(From other, string tag)
        {
            // A header that holds only an AddrSpec leaves NameAddress null in the copy.
            NameAddress = other.NameAddress != null ? other.NameAddress.SIPClone() : null;
            AddrSpec = other.AddrSpec;
            CopyParamsAndReplaceTag(other.FromParam, tag);
        }

        private void CopyParamsAndReplaceTag(IEnumerable<GenericParam> ogps, string tag)
        {
            // Returns early when a tag is already cached; in the copy constructor TagParamValue
            // starts null, so the copy always goes ahead.
            if (TagParam != null)
            {
                return;
            }

            var tmpfps = new List<GenericParam>();
            foreach (GenericParam gp in ogps)
            {
                if (gp is FromParam)
                {
                    // Every FromParam in the source is replaced, and TagParamValue ends on the
                    // last one; e.g. params [p, tag1, tag2] with tag "x" become [clone of p, new
                    // x, new x], and TagParam is the second new x.
                    TagParamValue = new FromParam(tag);
                    tmpfps.Add(TagParamValue);
                }
                else
                {
                    tmpfps.Add(gp.SIPClone());
                }
            }

            // The old enumerable is swapped for the new list only after the whole loop has run.
            FromParam = tmpfps;
        }

        private void FindTagParam()
        {
            // The first FromParam wins; e.g. for [p, tagA, tagB] TagParam becomes tagA, while tagB
            // stays in the list and is printed but not cached.
            foreach (GenericParam gp in FromParam)
            {
                if (gp is FromParam)
                {
                    TagParamValue = gp as FromParam;
                    break;
                }
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public override string SIPStringPart()
        {
            var sb = new StringBuilder();
            sb.Append("From: ");
            // When both forms are set, neither is printed, and only the parameters follow "From:
            // ".
            if (NameAddress == null)
            {
                sb.Append(AddrSpec.SIPStringPart());
            }
            else if (AddrSpec == null)
            {
                sb.Append(NameAddress.SIPStringPart());
            }
            // Parameters come after the address, with ';' as their separator.
            sb.Append(Util.FirstSepPrintList(FromParam.Cast<ISIPMessagePart>(), ';'));
            return sb.ToString();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public From SIPClone()
        {
            // The array is sized by one pass over FromParam and filled by a second, so the
            // enumerable must yield the same items both times.
            var fps = new GenericParam[FromParam.Count()];
            var i = 0;
            foreach (GenericParam gp in FromParam)
            {
                if (gp is FromParam)
                {
                    // Cloning through FromParam's own SIPClone keeps the copy typed as FromParam,
                    // so FindTagParam in the new header's constructor picks it up as the tag.
                    fps[i++] = ((FromParam)gp).SIPClone();
                }
                else
                {
                    fps[i++] = gp.SIPClone();
                }
            }

            // The AddrSpec instance is handed to the new header as is, while the NameAddress
            // branch below is cloned.
            if (AddrSpec != null)
            {
                return new From(AddrSpec, fps);
            }
            return new From(NameAddress.SIPClone(), fps);
        }

        /// <summary>
        /// Ezt referencia típusként overrideoljuk.
        /// </summary>
        /// <returns></returns>
        public override Header Clone()
        {
            return SIPClone();
        }

        #endregion

        /// <summary>
        /// 
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            From f2 = obj as From;
            if (f2 == null)
            {
                return false;
            }

            // Each address form is compared only when this header has it set.
            if (NameAddress != null)
            {
                if (f2.NameAddress == null)
                {
                    return false;
                }

                if (!NameAddress.Equals(f2.NameAddress))
                {
                    return false;
                }
            }

            if (AddrSpec != null)
            {
                if (f2.AddrSpec == null)
                {
                    return false;
                }

                if (!AddrSpec.Equals(f2.AddrSpec))
                {
                    return false;
                }
            }

            // Parameter lists must match under EnumUtils.StructuralEquality before the cached tags
            // are compared.
            if (!EnumUtils.StructuralEquality(FromParam, f2.FromParam))
            {
                return false;
            }

            // The tag is checked only when this header has one; the tag is also part of FromParam,
            // so the list comparison above already covers it.
            if (TagParam != null)
            {
                if (f2.TagParam == null)
                {
                    return false;
                }

                if (!TagParam.Equals(f2.TagParam))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
