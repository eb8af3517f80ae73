namespace Ozeki
{
    /// <summary>
    /// A text field that hides what is typed.
    /// </summary>
    public class OzGPC_PasswordBoxSimple : OzGPC_TextBox
    {
    }
}
