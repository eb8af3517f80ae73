/*
 * Abstract base for contact parameters, passing name and value to GenericParam.
 */
namespace Ozeki.VoIP
{
    public abstract class ContactParams : GenericParam
    {
        protected ContactParams(string name, string val) : base(name, val) { }
    }
}
