namespace Ozeki
{
    /// <summary>
    /// A field for a whole number between MinValue and MaxValue.
    /// </summary>
    public class OzGPC_NumberPickerInt : OzGPC
    {
        public NumberPickerType NumberType { get; set; }
        public int MinValue { get; set; }
        public int MaxValue { get; set; }
        public int Value { get; set; }
    }
}
