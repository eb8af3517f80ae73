namespace Ozeki
{
    /// <summary>
    /// A text field for a port number.
    /// </summary>
    public class OzGPC_PortEditor : OzGPC_TextBox
    {
    }
}
