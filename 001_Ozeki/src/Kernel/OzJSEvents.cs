using System;

namespace Ozeki
{
    /// <summary>
    /// The page events of a GUI part.
    /// </summary>
    public class OzJSEvents
    {
        public event EventHandler<OzAjaxUpdateArgs> OnClick;

        /// <summary>
        /// The user clicked the part.
        /// </summary>
        internal void CallOnClick(object sender)
        {
            OnClick.Raise(sender, new OzAjaxUpdateArgs());
        }
    }
}
