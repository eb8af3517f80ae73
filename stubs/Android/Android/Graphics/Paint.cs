// Stand-in for the Android API: Android.Graphics.Paint. Text is measured with a fixed advance of 0.6
// of the text size per character.
namespace Android.Graphics
{
    public class Paint : Java.Lang.Object
    {
        public Color Color { get; set; } = Color.Black;

        /// <summary>
        /// The alpha of Color.
        /// </summary>
        public int Alpha
        {
            get { return Color.A; }
            set { Color = new Color(Color.R, Color.G, Color.B, value); }
        }

        public float TextSize { get; set; } = 12f;

        public bool AntiAlias { get; set; }

        public Align TextAlign { get; set; }

        /// <summary>
        /// Shapes are always filled.
        /// </summary>
        public void SetStyle(Style style)
        {
        }

        public float MeasureText(string text)
        {
            return text.Length * TextSize * 0.6f;
        }

        public void GetTextBounds(string text, int start, int end, Rect bounds)
        {
            bounds.Left = 0;
            bounds.Top = -(int)(TextSize * 0.7f);
            bounds.Right = (int)MeasureText(text.Substring(start, end - start));
            bounds.Bottom = 0;
        }

        public enum Align
        {
            Left = 0,
            Center = 1,
        }

        public enum Style
        {
            Fill = 0,
        }
    }
}
