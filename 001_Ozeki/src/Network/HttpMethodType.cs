/*
 * The two HTTP request methods available here, GET and POST.
 */
namespace Ozeki.Network
{
    public enum HttpMethodType
    {
        GET,
        POST
    }
}
