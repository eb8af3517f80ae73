using System;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Encapsulates a Cancel request
    /// </summary>
    public class CancelRequestArgs : EventArgs
    {
    }

    /// <summary>
    /// Encapsulates a Cancel response
    /// </summary>
    public class CancelResponseArgs : SIPResponseArgs
    {
    }
}
