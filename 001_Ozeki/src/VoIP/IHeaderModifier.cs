/*
 * Rewrites a header's value and names the header in both its full and compact forms.
 */
namespace Ozeki.VoIP
{
    public interface IHeaderModifier
    {
        string Name { get; }

        string CompactName { get; }

        string Modify(string originalValue);
    }
}
