using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// Named values attached to a message. A tag without a value marks the message.
    /// </summary>
    public class OzTags
    {
        readonly Dictionary<string, string> _tags = new Dictionary<string, string>();

        /// <summary>
        /// Sets the tag, replacing its earlier value.
        /// </summary>
        public void AddTag(string name, string value)
        {
            lock (_tags)
                _tags[name] = value;
        }

        public void AddTag(string name)
        {
            AddTag(name, "");
        }

        /// <summary>
        /// Copies the given tags; a tag that is already set keeps its value unless overwrite is
        /// true.
        /// </summary>
        public void AddTag(OzTags tags, bool overwrite)
        {
            KeyValuePair<string, string>[] copied;
            lock (tags._tags)
                copied = new List<KeyValuePair<string, string>>(tags._tags).ToArray();
            lock (_tags)
            {
                foreach (var tag in copied)
                {
                    if (overwrite || !_tags.ContainsKey(tag.Key))
                        _tags[tag.Key] = tag.Value;
                }
            }
        }

        /// <summary>
        /// The tag's value, or null when it is not set.
        /// </summary>
        public string GetTag(string name)
        {
            lock (_tags)
                return _tags.TryGetValue(name, out var value) ? value : null;
        }
    }
}
