namespace Ozeki
{
    /// <summary>
    /// A check box on a form.
    /// </summary>
    public class OzGPC_CheckBox
    {
        public bool Enabled { get; set; } = true;
    }
}
