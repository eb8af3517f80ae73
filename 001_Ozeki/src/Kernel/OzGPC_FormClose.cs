namespace Ozeki
{
    /// <summary>
    /// Where a form ends on a page.
    /// </summary>
    public class OzGPC_FormClose : OzGPC
    {
    }
}
