namespace Ozeki
{
    /// <summary>
    /// The application profile the program runs with.
    /// </summary>
    public class OzAppProfile10
    {
    }
}
