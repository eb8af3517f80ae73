/*
 * The "tag" parameter of a From header. Cloning keeps the FromParam type.
 */
namespace Ozeki.VoIP
{
    public class FromParam : GenericParam
    {
        public string Tag => Value;

        public FromParam(string tag) : base("tag", tag) { }

        public override GenericParam SIPClone()
        {
            return new FromParam(Value);
        }
    }
}
