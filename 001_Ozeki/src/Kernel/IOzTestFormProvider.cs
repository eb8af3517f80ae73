namespace Ozeki
{
    /// <summary>
    /// An item with a form on which the user tries it out.
    /// </summary>
    public interface IOzTestFormProvider
    {
        OzGPC GetTestGPC();
    }
}
