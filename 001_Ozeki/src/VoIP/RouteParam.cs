/*
 * Represents one Route entry, a NameAddress plus optional route parameters. The one-argument
 * constructor supplies an empty array, so the parameter list is non-null unless null is passed
 * explicitly. Rendering tolerates a null parameter list, but cloning and equality both enumerate
 * RrParam.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki.VoIP
{
    /// <summary>
    /// 
    /// </summary>
    public class RouteParam : ISIPMessagePart, ISIPCloneable<RouteParam>
    {
        /// <summary>
        /// 
        /// </summary>
        public NameAddress NameAddress { get; private set; }

        /// <summary>
        /// 
        /// </summary>
        public IEnumerable<GenericParam> RrParam { get; private set; }

        #region Constructor

        /// <summary>
        /// 
        /// </summary>
        /// <param name="nameAddress"></param>
        public RouteParam(NameAddress nameAddress)
            : this(nameAddress, new GenericParam[] { })
        {
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="nameAddress"></param>
        /// <param name="rr"></param>
        public RouteParam(NameAddress nameAddress, IEnumerable<GenericParam> rr)
        {
            // The parameters are stored as given, with no copy, so later changes to the caller's
            // collection would show through RrParam.
            NameAddress = nameAddress;
            RrParam = rr;
        }

        #endregion

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public string SIPStringPart()
        {
            // With no parameter list, only the bracketed address is produced.
            if (RrParam == null)
            {
                return NameAddress.SIPStringPart();
            }
            // The parameters follow the address, separated by ';' through Util.FirstSepPrintList.
            return NameAddress.SIPStringPart() + Util.FirstSepPrintList(RrParam.Cast<ISIPMessagePart>(), ';');
        }

        /// <summary>
        /// Rekurziv másoló.
        /// </summary>
        /// <returns></returns>
        public RouteParam SIPClone()
        {
            // Both the address and the parameters are cloned. SIPCloneEnum receives RrParam, so
            // this path expects it to be non-null.
            return new RouteParam(NameAddress.SIPClone(), SIPClonableUtils.SIPCloneEnum(RrParam));
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            RouteParam rr2 = obj as RouteParam;
            if (rr2 == null)
            {
                return false;
            }

            if (!NameAddress.Equals(rr2.NameAddress))
            {
                return false;
            }

            // Matching is containment only: every parameter here must appear in rr2.RrParam, while
            // order and extra entries in rr2 are not checked.
            foreach (GenericParam gp in RrParam)
            {
                if (!rr2.RrParam.Contains(gp))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
