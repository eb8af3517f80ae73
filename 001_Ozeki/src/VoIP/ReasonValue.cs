using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki.VoIP
{
    /// <summary>
    /// An structure that contains one complete reason data.
    /// </summary>
    public class ReasonValue : ISIPMessagePart, ISIPCloneable<ReasonValue>
    {
        #region Propeties

        /// <summary>
        /// Could be SIP, Q.850 or an extension that used by another provider.
        /// </summary>
        public string Protocol { get; private set; }

        /// <summary>
        /// List of reason parameters that could be text, cause or extension token.
        /// </summary>
        public List<GenericParam> ReasonParams { get; private set; }

        /// <summary>
        /// Token, Sip or Q850.
        /// </summary>
        public ReasonProtocolType ProtocolType { get; private set; }

        #region Separation by type

        /// <summary>
        /// List of the reason tokens are causes.
        /// </summary>
        public List<ProtocolCause> ProtocolCauses
        {
            get
            {
                // The as-cast gives null for any "cause" parameter that is not a ProtocolCause,
                // for example one built directly as a GenericParam.
                return this.ReasonParams.Where( param => param.Name == "cause" ).Select( param => param as ProtocolCause ).ToList();
            }
        }

        /// <summary>
        /// List of the reason tokens are texts.
        /// </summary>
        public List<GenericParam> ReasonTexts
        {
            get
            {
                return this.ReasonParams.Where( param => param.Name == "text" ).ToList();
            }
        }

        /// <summary>
        /// List of other reason tokens.
        /// </summary>
        public List<GenericParam> ExtensionParams
        {
            get
            {
                // The three filters split ReasonParams by name, compared case-sensitively, with no
                // overlap.
                return this.ReasonParams.Where( param => param.Name != "text" && param.Name != "cause" ).ToList();
            }
        }
        #endregion

        #endregion

        #region Private constructor

        private ReasonValue()
        {
            this.ReasonParams = new List<GenericParam>();
        }

        #endregion

        #region Public constructors

        /// <summary>
        /// Constructs a new object of ReasonValue class with all variables.
        /// </summary>
        /// <param name="protocol">Could be token, sip, q.850 or another provider arbitrary token.</param>
        /// <param name="reasonParams">Must not null and contains all necessary reason params.</param>
        public ReasonValue( string protocol, IEnumerable<GenericParam> reasonParams )
            : this( protocol )
        {
            // A null reasonParams throws here. It is enumerated once and then copied.
            foreach (var reasonParam in reasonParams)
            {
                this.ReasonParams.Add( reasonParam );
            }
        }

        /// <summary>
        /// Constructs a new object of ReasonValue class with an empty reason params list.
        /// </summary>
        /// <param name="protocol">Could be token, sip, q.850 or another provider arbitrary token.</param>
        public ReasonValue( string protocol ) : this()
        {
            this.Protocol = protocol;
            // The match ignores case. Anything other than "sip" or "q.850" becomes Token, while
            // Protocol keeps the original text.
            switch (protocol.ToLower())
            {
                case "sip":
                    this.ProtocolType = ReasonProtocolType.SIP;
                    break;

                case "q.850":
                    this.ProtocolType = ReasonProtocolType.Q850;
                    break;
                default:
                    this.ProtocolType = ReasonProtocolType.Token;
                    break;
            }
        }

        #endregion

        #region ISIPMessagePart members

        public string SIPStringPart()
        {
            var ret = new System.Text.StringBuilder();
            ret.Append( this.Protocol );
            foreach (var reasonParam in this.ReasonParams)
            {
                ret.Append( ";" );
                // Parameters are written after the protocol in list order, each preceded by ';',
                // for example SIP;cause=200;text="x".
                ret.Append( reasonParam.SIPStringPart() );
            }
            return ret.ToString();
        }
        #endregion

        #region ISIPCloneable<ReasonValue> impementation
        public ReasonValue SIPClone()
        {
            // This constructor recomputes ProtocolType from Protocol, so the clone's type matches
            // the original's.
            var clone = new ReasonValue( this.Protocol );
            foreach (var reasonParam in this.ReasonParams)
            {
                clone.ReasonParams.Add( reasonParam.SIPClone() );
            }
            return clone;
        }
        #endregion

        public override bool Equals( object obj )
        {
            var other = obj as ReasonValue;
            if (other == null)
                return false;
            if (this.Protocol != other.Protocol)
                return false;
            if (!this.ReasonParams.StructuralEquality( other.ReasonParams ))
                return false;
            if (this.ProtocolType != other.ProtocolType)
                return false;
            return true;
        }
    }
}
