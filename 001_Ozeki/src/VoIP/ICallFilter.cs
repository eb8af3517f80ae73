/*
 * Picks the extension that should handle a given call and returns it as an IExtension.
 */
namespace Ozeki.VoIP
{
    public interface ICallFilter
    {
        IExtension FilterCall(IBaseCall call);
    }
}
