namespace Ozeki
{
    /// <summary>
    /// A drop-down list on a form; Value is the selected item.
    /// </summary>
    public class OzGPC_ComboBox<T>
    {
        public OzGPC_ComboBox()
        {
        }

        /// <summary>
        /// A list of the items, named for the form; emptyText is shown when there are none.
        /// </summary>
        public OzGPC_ComboBox(string name, string emptyText, System.Collections.Generic.List<T> items)
        {
            Name = name;
            EmptyText = emptyText;
            Items = items;
        }

        public string Name { get; }
        public string EmptyText { get; }
        public System.Collections.Generic.List<T> Items { get; }
        public T Value { get; set; }
        public int SelectedIndex { get; set; }

        public virtual void SetValue(object value)
        {
            Value = (T)value;
        }

        /// <summary>
        /// Gives the value that the posted text (from) stands for.
        /// </summary>
        public virtual bool TryParse(OzHttpRequestParams request, object sender, string from, out object to)
        {
            to = Value;
            return true;
        }
    }
}
