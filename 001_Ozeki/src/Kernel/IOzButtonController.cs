namespace Ozeki
{
    /// <summary>
    /// Marks a connection whose state the GUI shows on a button.
    /// </summary>
    public interface IOzButtonController
    {
    }
}
