/*
 * Body content types: plain text, XML, or URL-encoded form data.
 */
namespace Ozeki.Network
{
    public enum ContentTypes
    {
        Plain,
        XML,
        WWWFormUrlencoded
    }
}
