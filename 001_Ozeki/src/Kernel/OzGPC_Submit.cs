namespace Ozeki
{
    /// <summary>
    /// The button that sends a form.
    /// </summary>
    public class OzGPC_Submit : OzGPC_Button
    {
        public OzGPC_Submit(string label) : base(label)
        {
        }
    }
}
