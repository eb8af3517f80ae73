using System;

namespace Ozeki
{
    /// <summary>
    /// Raising events.
    /// </summary>
    public static class OzEventArgsExtension
    {
        /// <summary>
        /// Raises the event, when it has handlers.
        /// </summary>
        public static void Raise<T>(this EventHandler<T> handler, object sender, T args)
        {
            handler?.Invoke(sender, args);
        }
    }
}
