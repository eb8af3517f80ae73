/*
 * Represents a MIME media type as a type token, subtype and parameters. It can be built from a
 * "type/subtype" string, from separate parts, or by the internal default of application/sdp.
 * Rendering writes "type/subtype" plus name=value parameters. Cloning copies each parameter, and
 * equality compares the tokens and then checks parameter containment.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki.VoIP
{
    /// <summary>
    /// 
    /// </summary>
    public class VoIPMediaType : ISIPMessagePart, ISIPCloneable<VoIPMediaType>
    {
        /// <summary>
        /// 
        /// </summary>
        public string MTypeToken { get; private set; }

        /// <summary>
        /// 
        /// </summary>
        public string MSubType { get; private set; }

        /// <summary>
        /// 
        /// </summary>
        public IEnumerable<GenericParam> Parameters { get; private set; }

        #region Constructor

        /// <summary>
        /// 
        /// </summary>
        /// <param name="mediaType"></param>
        public VoIPMediaType(string mediaType)
        {
            // The string is split on every '/'; "text" gives MSubType null, and "a/b/c" keeps "a"
            // and "b" and drops "c".
            var tokens = mediaType.Split('/');
            MTypeToken = tokens[0];
            if (tokens.Length > 1)
            {
                MSubType = tokens[1];
            }
            // A fresh empty list keeps Parameters enumerable for SIPClone and Equals.
            Parameters = new List<GenericParam>();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="mt"></param>
        /// <param name="ms"></param>
        public VoIPMediaType(string mt, string ms)
            : this(mt, ms, new List<GenericParam>())
        {
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="type"></param>
        /// <param name="subType"></param>
        /// <param name="parameters"></param>
        public VoIPMediaType(string type, string subType, IEnumerable<GenericParam> parameters)
        {
            MTypeToken = type;
            MSubType = subType;
            Parameters = parameters;
        }

        /// <summary>
        /// This default produces application/sdp with a NullEnumerable as the parameter collection.
        /// </summary>
        internal VoIPMediaType()
        {
            this.MTypeToken = "application";
            this.MSubType = "sdp";
            Parameters = new NullEnumerable<GenericParam>();
        }
        #endregion

        /// <summary>
        /// 
        /// </summary>
        /// <param name="mediaType"></param>
        /// <returns></returns>
        public static VoIPMediaType FromString(string mediaType)
        {
            var tokens = mediaType.Split('/');
            // Input without a '/' goes to the single-string constructor, which leaves MSubType
            // null. Otherwise the first two tokens are used, so "application/sdp" yields
            // MTypeToken "application" and MSubType "sdp".
            if (tokens.Length < 2)
            {
                return new VoIPMediaType(mediaType);
            }
            return new VoIPMediaType(tokens[0], tokens[1]);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public string SIPStringPart()
        {
            // The "/" is always written, so a null MSubType renders as "type/".
            if (Parameters == null)
            {
                return MTypeToken + "/" + MSubType;
            }

            // Each parameter becomes Name=Value, and the items are separated by ';'; for example,
            // a charset parameter with value utf-8 becomes charset=utf-8.
            return MTypeToken + "/" + MSubType + Util.FirstSepPrintList(Parameters.Select(t => t.Name + "=" + t.Value).Cast<object>(), ';');
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public VoIPMediaType SIPClone()
        {
            // Each parameter is cloned into a new list, so the copy does not share parameter
            // objects with this instance.
            var ps = new List<GenericParam>();
            foreach (var p in Parameters)
            {
                ps.Add(p.SIPClone());
            }

            return new VoIPMediaType(MTypeToken, MSubType, ps);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            VoIPMediaType vt2 = obj as VoIPMediaType;
            if (vt2 == null)
            {
                return false;
            }

            // The == operator compares string values and handles nulls, so two null subtypes count
            // as equal.
            if (MTypeToken != vt2.MTypeToken)
            {
                return false;
            }

            if (MSubType != vt2.MSubType)
            {
                return false;
            }

            // Parameters are checked one way, by containment through GenericParam.Equals; order is
            // ignored and extra parameters on vt2 are allowed.
            foreach (GenericParam gp in Parameters)
            {
                if (!vt2.Parameters.Contains(gp))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
