namespace Ozeki
{
    /// <summary>
    /// A button; JS.OnClick tells of its clicks.
    /// </summary>
    public class OzGPC_Button : OzGPC
    {
        public string Label { get; set; }
        public bool Enabled { get; set; } = true;
        public OzJSEvents JS { get; } = new OzJSEvents();

        public OzGPC_Button()
        {
        }

        public OzGPC_Button(string label)
        {
            Label = label;
        }
    }
}
