namespace Ozeki
{
    /// <summary>
    /// A read-only text on a form.
    /// </summary>
    public class OzGPC_Label : OzGPC
    {
        public string Text { get; set; }

        public OzGPC_Label()
        {
        }

        public OzGPC_Label(string text)
        {
            Text = text;
        }
    }
}
