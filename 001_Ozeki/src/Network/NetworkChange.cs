using System;

namespace Ozeki.Network
{
    /// <summary>
    /// Provides information about network address changes. 
    /// </summary>
    public static class NetworkChange
    {
        private static INetworkChange inner;

        /// <summary>
        /// Occurs when the availability of a network connection changes.
        /// </summary>
        public static event EventHandler NetworkAvailabilityChanged;
        /// <summary>
        /// Network address changed event.
        /// </summary>
        public static event EventHandler NetworkAddressChanged;

        /// <summary>
        /// The platform implementation is chosen once, on first use of this class, and every
        /// subscriber shares it.
        /// </summary>
        static NetworkChange()
        {
            inner = NetworkChangeFactory.Create();
            inner.NetworkAvailabilityChanged += inner_NetworkAvailabilityChanged;
            inner.NetworkAddressChanged += inner_NetworkAddressChanged;
        }

        private static void inner_NetworkAvailabilityChanged(object sender, EventArgs e)
        {
            var handler = NetworkAvailabilityChanged;
            if (handler != null)
                handler(new object(), e);
        }

        private static void inner_NetworkAddressChanged(object sender, EventArgs e)
        {
            var handler = NetworkAddressChanged;
            if (handler != null)
                handler(new object(), e);
        }
    }
}
