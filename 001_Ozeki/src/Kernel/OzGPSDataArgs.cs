using System;

namespace Ozeki
{
    /// <summary>
    /// Carries a position fix.
    /// </summary>
    public class OzGPSDataArgs : EventArgs
    {
        public OzGPSData Data { get; }

        public OzGPSDataArgs(OzGPSData data)
        {
            Data = data;
        }
    }
}
