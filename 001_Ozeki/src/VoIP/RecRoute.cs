/*
 * Represents one Record-Route entry, a NameAddress plus route parameters. It renders the address
 * followed by its parameters, clones both parts and compares them. RRParam must be non-null for
 * all three operations because each one enumerates it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki.VoIP
{
    /// <summary>
    /// 
    /// </summary>
    public class RecRoute : ISIPMessagePart, ISIPCloneable<RecRoute>
    {
        /// <summary>
        /// 
        /// </summary>
        public NameAddress NameAddress { get; private set; }

        /// <summary>
        /// 
        /// </summary>
        public IEnumerable<GenericParam> RRParam { get; private set; }

        #region Constructor

        /// <summary>
        /// 
        /// </summary>
        /// <param name="nameAddress"></param>
        /// <param name="rr"></param>
        public RecRoute(NameAddress nameAddress, IEnumerable<GenericParam> rr)
        {
            NameAddress = nameAddress;
            RRParam = rr;
        }

        #endregion

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public string SIPStringPart()
        {
            // The address is written first, and Util.FirstSepPrintList appends the parameters with
            // ';' as separator.
            return NameAddress.SIPStringPart() +
                   Util.FirstSepPrintList(RRParam.Cast<ISIPMessagePart>(), ';');
        }

        /// <summary>
        /// Rekurziv másoló.
        /// </summary>
        /// <returns></returns>
        public RecRoute SIPClone()
        {
            // The NameAddress and the parameter sequence are both cloned, so the new entry does
            // not share them with this one.
            return new RecRoute(NameAddress.SIPClone(), SIPClonableUtils.SIPCloneEnum(RRParam));
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            RecRoute rr2 = obj as RecRoute;
            if (rr2 == null)
            {
                return false;
            }

            if (!NameAddress.Equals(rr2.NameAddress))
            {
                return false;
            }

            // Parameter matching is one-way containment based on GenericParam.Equals; order is
            // ignored and extra parameters on rr2 are tolerated.
            foreach (GenericParam gp in RRParam)
            {
                if (!rr2.RRParam.Contains(gp))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
