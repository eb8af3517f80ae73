using System;

namespace Ozeki
{
    /// <summary>
    /// Tells that a control's item was changed on the web GUI.
    /// </summary>
    public class OzAjaxUpdateArgs_WithItemT<T> : EventArgs
    {
    }
}
