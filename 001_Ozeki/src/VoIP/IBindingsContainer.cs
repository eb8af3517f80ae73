/*
 * Looks up the extensions bound to a SIP identity, either as a count or as the bindings
 * themselves.
 */
namespace Ozeki.VoIP
{
    using System.Collections.Generic;

    public interface IBindingsContainer
    {
        int GetBindingsCount(SIPAddress identity);

        IEnumerable<ISIPExtension> GetBindings(SIPAddress identity);
    }
}
