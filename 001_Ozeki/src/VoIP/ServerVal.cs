using System;

namespace Ozeki.VoIP
{
    /// <summary>
    /// 
    /// </summary>
    internal class ServerVal : ISIPMessagePart, ISIPCloneable<ServerVal>
    {
        /// <summary>
        /// True, ha a ServerValban comment van.
        /// </summary>
        public bool IsComment { get; private set; }

        /// <summary>
        /// Az üzenetben szereplő comment.
        /// </summary>
        public string Comment { get; private set; }

        /// <summary>
        /// Az üzenetben szereplő produktum neve.
        /// </summary>
        public string Product { get; private set; }

        /// <summary>
        /// 
        /// Az üzenetben szereplő produktum verziója. Lehet null is.
        /// 
        /// </summary>
        public string ProductVersion { get; private set; }

        #region Constructor

        /// <summary>
        /// 
        /// </summary>
        /// <param name="comment"></param>
        public ServerVal(string comment)
        {
            // Comment form: Product and ProductVersion stay null.
            Comment = comment;
            IsComment = true;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="p"></param>
        /// <param name="pv"></param>
        public ServerVal(string p, string pv)
        {
            Product = p;
            ProductVersion = pv;
            // Product form: Comment stays null.
            IsComment = false;
        }

        #endregion

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public string SIPStringPart()
        {
            // The comment is returned as it was stored, with no parentheses added.
            if (IsComment)
            {
                return Comment;
            }
            // A null version prints the product alone, for example "x" instead of "x/1".
            if (ProductVersion != null)
            {
                return Product + "/" + ProductVersion;
            }
            return Product;
        }

        /// <summary>
        /// Rekurziv másoló.
        /// </summary>
        /// <returns></returns>
        public ServerVal SIPClone()
        {
            if (IsComment)
            {
                return new ServerVal(Comment);
            }
            return new ServerVal(Product, ProductVersion);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            ServerVal sv2 = obj as ServerVal;
            if (sv2 == null)
            {
                return false;
            }

            if (!IsComment.Equals(sv2.IsComment))
            {
                return false;
            }

            // string.Equals on two nulls returns true, so the field unused by each form does not
            // affect the result.
            if (!string.Equals(Comment, sv2.Comment))
            {
                return false;
            }

            if (!string.Equals(Product, sv2.Product))
            {
                return false;
            }

            if (!string.Equals(ProductVersion, sv2.ProductVersion))
            {
                return false;
            }

            return true;
        }
    }
}
