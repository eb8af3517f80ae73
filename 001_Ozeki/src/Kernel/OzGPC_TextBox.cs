namespace Ozeki
{
    /// <summary>
    /// A text field on a form.
    /// </summary>
    public class OzGPC_TextBox
    {
    }
}
