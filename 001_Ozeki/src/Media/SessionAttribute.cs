namespace Ozeki.Media
{
    /// <summary>
    /// An SDP attribute (a=name[:value]) of a media description; Value is null for flag
    /// attributes such as "sendrecv".
    /// </summary>
    public class SessionAttribute
    {
        public string Name { get; private set; }

        public string Value { get; private set; }

        public SessionAttribute(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public SessionAttribute Clone()
        {
            return new SessionAttribute(Name, Value);
        }

        public override string ToString()
        {
            return Value == null ? Name : Name + ":" + Value;
        }
    }
}
