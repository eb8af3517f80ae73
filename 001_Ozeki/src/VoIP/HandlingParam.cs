/*
 * The "handling" parameter, keeping the Handling enum value alongside its text token.
 */
namespace Ozeki.VoIP
{
    internal class HandlingParam : GenericParam
    {
        public Handling Handling { get; private set; }

        public string HandlingToken => Value;

        public HandlingParam(Handling h, string t) : base("handling", t)
        {
            Handling = h;
        }
    }
}
