/*
 * The "tag" parameter of a To header. Cloning keeps the ToParam type.
 */
namespace Ozeki.VoIP
{
    public class ToParam : GenericParam
    {
        public string Tag => Value;

        public ToParam(string tag) : base("tag", tag) { }

        public override GenericParam SIPClone()
        {
            return new ToParam(Value);
        }
    }
}
