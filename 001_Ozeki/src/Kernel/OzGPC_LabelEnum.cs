namespace Ozeki
{
    /// <summary>
    /// A label that shows an enum value.
    /// </summary>
    public class OzGPC_LabelEnum : OzGPC_Label
    {
    }
}
