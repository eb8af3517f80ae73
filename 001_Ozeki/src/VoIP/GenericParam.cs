/*
 * A name with an optional value, rendered as name or name=value, which the typed parameter classes
 * build on.
 */
namespace Ozeki.VoIP
{
    /// <summary>
    /// Generic (name[=value]) for generic params
    /// </summary>
    public class GenericParam : ISIPMessagePart, ISIPCloneable<GenericParam>, IGenericParam
    {
        public string Name { get; private set; }

        /// <summary>
        /// Unlike Name, Value can be changed after construction.
        /// </summary>
        public string Value { get; set; }

        public GenericParam(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public GenericParam(string name)
        {
            Name = name;
            Value = null;
        }

        public virtual string SIPStringPart()
        {
            // Only null drops the '=': an empty Value gives "name=", while "5" gives "name=5".
            if (Value == null)
                return Name;

            return Name + "=" + Value;
        }

        public virtual GenericParam SIPClone()
        {
            if (Value == null)
                return new GenericParam(Name);
            return new GenericParam(Name, Value);
        }

        public override bool Equals(object obj)
        {
            var that = obj as GenericParam;
            if (that == null) return false;
            // Name and value are compared as exact, case-sensitive strings.
            if (Name != that.Name) return false;
            if (Value != that.Value) return false;

            return true;
        }
    }
}
