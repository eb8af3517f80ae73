/*
 * Parses message content of its declared content type into a typed value.
 */
namespace Ozeki.VoIP
{
    public interface IContentParser<T>
    {
        string ContentType { get; }

        T Parse(string content);
    }
}
