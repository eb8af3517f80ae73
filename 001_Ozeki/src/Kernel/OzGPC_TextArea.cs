/*
 * A text field of several lines whose text lives in a StringBuilder that is locked on every
 * access, so Value, Clear and AppendLine can be called from different threads.
 */
using System.Text;

namespace Ozeki
{
    /// <summary>
    /// A text field of several lines.
    /// </summary>
    public class OzGPC_TextArea : OzGPC
    {
        readonly StringBuilder _text = new StringBuilder();

        public string Name { get; }
        public int Rows { get; }
        public int Columns { get; }

        public OzGPC_TextArea(string name, string value, string cssClass, int rows, int columns)
        {
            Name = name;
            _text.Append(value);
            if (!string.IsNullOrEmpty(cssClass))
                AddClass(cssClass);
            Rows = rows;
            Columns = columns;
        }

        public string Value
        {
            get { lock (_text) return _text.ToString(); }
            // Replacing the whole text is one locked step, so no reader sees it half cleared.
            set { lock (_text) _text.Clear().Append(value); }
        }

        public void Clear()
        {
            Value = "";
        }

        public void AppendLine(string line)
        {
            // Each line ends with CR LF; appending "a" then "b" to empty text gives "a\r\nb\r\n".
            lock (_text)
                _text.Append(line).Append("\r\n");
        }
    }
}
