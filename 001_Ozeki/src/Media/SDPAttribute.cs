/*
 * Base form of every "a=" line: a type, a name and an optional value, printed either as a flag or
 * as name:value. Equality and hashing use only Name and Value. Subclasses can set Value after
 * construction to compose it from their own fields.
 */
namespace Ozeki.Media
{
    using System;

    /// <summary>
    /// Global attributes are in form of "a=" followed by a value and followed by CRLF.
    /// Attributes can also be a property that consists of a flag "a=" followed directly
    /// by CRLF.
    /// </summary>
    /// <see cref="http://tools.ietf.org/html/rfc4566#section-5.13"/>
    public class SDPAttribute : SDPField, IEquatable<SDPAttribute>
    {
        public SDPAttributeType Type { get; private set; }

        public string Name { get; private set; }

        /// <summary>
        /// The protected setter lets subclasses build the value after the base constructor has run.
        /// </summary>
        public string Value { get; protected set; }
        
        public SDPAttribute()
        {
        }

        public SDPAttribute(SDPAttributeType type, string name, string value)
        {
            Type = type;
            Name = name;
            Value = value;
        }

        public SDPAttribute(SDPAttributeType type, string name)
            : this(type, name, null)
        {
        }

        public override string PrintSDPData()
        {
            // A null value gives the flag form, e.g. "a=sendonly\r\n"; an empty string still
            // prints the colon, as in "a=orient:\r\n".
            if(Value == null)
            {
                return "a=" + Name + "\r\n";
            }

            return "a=" + Name + ":" + Value + "\r\n";
        }

        public bool Equals(SDPAttribute other)
        {
            if(other == null)
            {
                return false;
            }

            // Type is not compared, so two attributes with the same name and value are equal
            // whatever their Type.
            if(other.Name != Name)
            {
                return false;
            }

            if(other.Value != Value)
            {
                return false;
            }

            return true;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SDPAttribute);
        }

        public override int GetHashCode()
        {
            // Combines the same two members that Equals compares, so equal attributes hash alike.
            return Name.GetHashCode() + (Value == null ? 0 : Value.GetHashCode());
        }

        public override string ToString()
        {
            if(Value == null)
            {
                return Name;
            }

            return String.Format("{0}:{1}", Name, Value);
        }
    }
}
