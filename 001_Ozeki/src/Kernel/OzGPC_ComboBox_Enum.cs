using System;

namespace Ozeki
{
    /// <summary>
    /// A drop-down list of the values of an enum.
    /// </summary>
    public class OzGPC_ComboBox_Enum<T> : OzGPC_ComboBox<T> where T : struct, Enum
    {
        /// <summary>
        /// The posted text is the value's name.
        /// </summary>
        public override bool TryParse(OzHttpRequestParams request, object sender, string from, out object to)
        {
            var parsed = Enum.TryParse(from, out T value);
            to = value;
            return parsed;
        }
    }
}
