/*
 * Holds the text part of a syslog line, with an optional tag.
 */
namespace Ozeki.Common
{
    internal class SysMessage
    {
        private readonly string tag;
        private readonly string content;

        public SysMessage(string content)
        {
            this.content = content;
        }

        public SysMessage(string tag, string content)
            : this(content)
        {
            this.tag = tag;
        }

        public override string ToString()
        {
            // Without a tag only the content is returned; with one the result is "tag: content".
            if (tag == null)
                return content;
            return string.Format("{0}: {1}", tag, content);
        }

    }
}
