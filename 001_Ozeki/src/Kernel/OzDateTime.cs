using System;

namespace Ozeki
{
    /// <summary>
    /// The kernel's clock.
    /// </summary>
    public static class OzDateTime
    {
        public static DateTime Now
        {
            get { return DateTime.Now; }
        }
    }
}
