namespace Ozeki
{
    /// <summary>
    /// Which numbers a number picker offers.
    /// </summary>
    public enum NumberPickerType
    {
        All
    }
}
