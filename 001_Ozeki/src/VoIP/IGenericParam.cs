/*
 * A simple pair of a name and a string value.
 */
namespace Ozeki.VoIP
{
    public interface IGenericParam
    {
        string Name { get; }

        string Value { get; }
    }
}
