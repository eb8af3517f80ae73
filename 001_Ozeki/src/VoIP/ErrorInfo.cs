using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki.VoIP
{
    /// <summary>
    /// "Error-Info" HCOLON error-uri * (COMMA error-uri)
    /// </summary>
    internal sealed class ErrorInfo : Header, ISIPCloneable<ErrorInfo>
    {
        /// <summary>
        /// 
        /// </summary>
        public IEnumerable<ErrorUri> ErrorUri { get; private set; }

        #region Constructor

        /// <summary>
        /// 
        /// </summary>
        /// <param name="errorUri"></param>
        public ErrorInfo(IEnumerable<ErrorUri> errorUri)
        {
            // The list is stored as given; the clone copies each element.
            ErrorUri = errorUri;
        }

        /// <summary>
        /// 
        /// </summary>
        public override HeaderType HeaderType
        {
            get { return HeaderType.ErrorInfo; }
        }

        #endregion

        #region ISIPMessagePart Members

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public override string SIPStringPart()
        {
            // Printed name is "Error-Info:" with no space, matching the header this class describes.
            return "Error-Info:" + Util.InnerSepPrintList(this.ErrorUri.Cast<ISIPMessagePart>(), ", ");
        }

        /// <summary>
        /// Rekurziv másoló.
        /// </summary>
        /// <returns></returns>
        public ErrorInfo SIPClone()
        {
            return new ErrorInfo(SIPClonableUtils.SIPCloneEnum(ErrorUri));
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
            ErrorInfo e2 = obj as ErrorInfo;
            if (e2 == null)
            {
                return false;
            }

            // Compares the lists through EnumUtils.StructuralEquality instead of the one-way
            // containment used in the parameter classes.
            if (!EnumUtils.StructuralEquality(ErrorUri, e2.ErrorUri))
            {
                return false;
            }

            return true;
        }
    }
}
