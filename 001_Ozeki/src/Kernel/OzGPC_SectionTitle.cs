namespace Ozeki
{
    /// <summary>
    /// The title of a section of a page.
    /// </summary>
    public class OzGPC_SectionTitle : OzGPC_List
    {
    }
}
