namespace Ozeki.Media
{
    /// <summary>
    /// s=&lt;session name&gt;; an empty name prints as "s= ", since the line may not be empty.
    /// </summary>
    public class SDPSessionName : SDPField
    {
        public string Name { get; private set; }

        public SDPSessionName(string name)
        {
            Name = name;
        }

        public override string PrintSDPData()
        {
            return "s=" + (string.IsNullOrEmpty(Name) ? " " : Name) + "\r\n";
        }
    }
}
