/*
 * A serializable name and value pair for SIP parameters, whose equality and hash code are built
 * from both fields.
 */
using System.Runtime.Serialization;

namespace Ozeki.VoIP
{
    [DataContract(Name = "SIPParam", Namespace = "Ozeki.VoIP")]
    public class SIPParam : IGenericParam
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Value { get; set; }

        public SIPParam()
        {
        }

        public SIPParam(string name, string value)
        {
            Name = name;
            Value = value;
        }

        /// <summary>
        /// Names are compared case-sensitively, and a null Value equals only another null Value.
        /// </summary>
        public override bool Equals(object obj)
        {
            var compareTo = obj as SIPParam;
            if (compareTo == null) return false;

            if (!Name.Equals(compareTo.Name)) return false;
            if (Value == null) return compareTo.Value == null;
            if (!Value.Equals(compareTo.Value)) return false;
            return true;
        }

        public override int GetHashCode()
        {
            // A null Value adds zero, so the hash stays consistent with Equals treating two null
            // values as equal.
            var retVal = 0;
            if (Value != null) retVal = Value.GetHashCode();
            return Name.GetHashCode() + retVal;
        }
    }
}
