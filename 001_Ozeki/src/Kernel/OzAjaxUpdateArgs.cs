using System;

namespace Ozeki
{
    /// <summary>
    /// Tells of a user's action on a GUI part.
    /// </summary>
    public class OzAjaxUpdateArgs : EventArgs
    {
    }
}
