namespace Ozeki
{
    /// <summary>
    /// Where a form begins on a page.
    /// </summary>
    public class OzGPC_FormOpen : OzGPC
    {
    }
}
