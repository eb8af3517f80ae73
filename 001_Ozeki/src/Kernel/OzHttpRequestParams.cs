namespace Ozeki
{
    /// <summary>
    /// The parameters of a request from the web GUI.
    /// </summary>
    public class OzHttpRequestParams
    {
    }
}
