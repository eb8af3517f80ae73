namespace Ozeki
{
    /// <summary>
    /// A field for a number on a form; the form attribute's InitParameters give its minimum, step
    /// and maximum.
    /// </summary>
    public class OzGPC_NumberPickerDouble : OzGPC
    {
    }
}
