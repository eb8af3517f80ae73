/*
 * Routing result that targets an extension. It carries the extension ID, its DialInfo, a ring time
 * and a name/value parameter map in which the first value for each name wins. Clone gives the copy
 * its own parameter map and a DialInfo from DialInfo.Clone. Equals compares the ID, and also the
 * DialInfo when both sides have one.
 */
using System;
using System.Collections.Generic;

namespace Ozeki.VoIP
{
    public class Destination : IDialplanResult
    {
        Dictionary<string, string> additionalParameters;

        public string ExtensionID { get; set; }

        public DialInfo DialInfo { get; set; }

        public int RingTime { get; set; }

        public RoutingResultType Type
        {
            get { return RoutingResultType.Extension; }
        }


        public IDictionary<string, string> AdditionalParameters
        {
            get { return additionalParameters; }
        }

        public Destination() 
        {
            additionalParameters = new Dictionary<string, string>();
        }

        /// <summary>
        /// The DialInfo is built from the same ID, so ExtensionID and DialInfo start in step.
        /// </summary>
        public Destination(string extensionID)
            : this()
        {
            ExtensionID = extensionID;

            DialInfo = new DialInfo (extensionID);
        }

        /// <summary>
        /// ExtensionID is taken from dialInfo.Dialed, so a null dialInfo throws here.
        /// </summary>
        public Destination(DialInfo dialInfo) : this()
        {
            DialInfo = dialInfo;
            ExtensionID = dialInfo.Dialed;
        }

        /// <summary>
        /// A duplicate name is refused with false and the existing value is kept. A null name
        /// throws from the dictionary.
        /// </summary>
        public bool AddAdditionalParameter(string name, string value)
        {
            if (additionalParameters.ContainsKey(name))
            {
                return false;
            }

            additionalParameters.Add(name, value);
            return true;
        }

        public Destination Clone()
        {
            Destination clone = new Destination();
            clone.ExtensionID = ExtensionID;
            clone.DialInfo = this.DialInfo != null ? this.DialInfo.Clone() : null;
            clone.RingTime = RingTime;

            foreach (var kvp in additionalParameters)
            {
                clone.AddAdditionalParameter(kvp.Key, kvp.Value);
            }

            return clone;
        }

        public override bool Equals(object obj)
        {
            Destination other = obj as Destination;
            if (other == null)
            {
                return false;
            }
            if (ExtensionID != other.ExtensionID)
            {
                return false;
            }
            // DialInfo counts only when both sides have one, so a Destination with a null DialInfo
            // equals any Destination with the same ExtensionID.
            if (this.DialInfo != null && other.DialInfo != null && 
                !this.DialInfo.Equals (other.DialInfo)) {
                    return false;
            }
            return true;
        }

        public override string ToString ()
        {
            return ExtensionID;
        }
    }
}
