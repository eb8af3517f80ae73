namespace Ozeki
{
    /// <summary>
    /// A piece of text read on a picture; two are equal when their texts are.
    /// </summary>
    public class OzDetectedTextBlock
    {
        public string Text { get; }

        public OzDetectedTextBlock(string text)
        {
            Text = text;
        }

        public override bool Equals(object obj)
        {
            var other = obj as OzDetectedTextBlock;
            return other != null && other.Text == Text;
        }

        public override int GetHashCode()
        {
            return Text == null ? 0 : Text.GetHashCode();
        }

        public override string ToString()
        {
            return Text;
        }
    }
}
